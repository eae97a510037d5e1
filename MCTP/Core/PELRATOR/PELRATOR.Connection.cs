/*
 * Drives the connection lifecycle of the trading brokers. Start loads each enabled broker
 * connection from every module setting into a shared wrapper, then connects it either directly or
 * after an asynchronous permission logon keyed by ARK order ID. Verification results arrive in
 * VerifyApi_OnLogonState, which updates _arkVerifyList and connects or disconnects the brokers
 * parked in _waitVerifyBrokers. Every broker state change funnels through OnBrokerStateEvent,
 * which judges from all enabled brokers whether the whole channel is up or down and clears
 * IsConnectionBusy, the flag Start and Close check under _connectionLocker. While connected, a
 * one-second timer cancels orders at configured times, and a day-change timer rewrites version
 * logs after each midnight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Net.NetworkInformation;
using System.Timers;
using libOrderVerifyApi;
using PriteLio;

using Core.Setting;
using Core.PELRATOR.SettingList;
using Core.Setting.Inventory;
using Core.BaseBroker;
using Core.GlobalData;
using Core.MCOrderInterface;
using ConcessionLogicType = Core.BusinessLogic.Concession.ConcessionLogicsType;
using Core.Strategy;
using Logger;
using PopupNotification;
using Core.BelveLia.Models;
using Core.BelveLia.Enums;
using Core.BusinessLogic.Concession;
using System.Windows.Forms;
using Core.PELRATOR.SettingList;
using Core.Setting.Alarm;
using Core.BusinessLogic.OrderSplit;
using DalraNix;
using ExtLib.Enum;

namespace Core.PELRATOR
{
    /// <summary>
    /// Best Way To Trade API
    /// </summary>
    public partial class PELRATOR : IDisposable
    {
        /// <summary>
        /// 因驗證成功，故移除此Broker於待驗證佇列
        /// </summary>
        /// <param name="bk"></param>
        private void RemoveWaitVerifyBrokers_ThreadSafe(BrokerWrapper bk)
        {
            // The unlocked Contains lets a broker that is not queued skip the lock. The check is
            // repeated under _waitVerifyLock so the Remove only happens if the broker is still
            // present once the lock is held.
            if (_waitVerifyBrokers.Contains(bk))
            {
                lock (_waitVerifyLock)
                {
                    if (_waitVerifyBrokers.Contains(bk))
                    {
                        _waitVerifyBrokers.Remove(bk);
                    }
                }
            }
        }

        /// <summary>
        /// 取得時間到隔天 00:00:10 前剩餘秒數
        /// </summary>
        /// <param name="startTime">於隔天開始計算這一天(00:00:00)</param>
        /// <returns></returns>
        private double GetNextDayRemainingSeconds(DateTime startTime)
        {
            // Rebuilds startTime truncated to midnight of the same day by formatting it with a
            // zero time and parsing it back. The same date pattern on both sides keeps the
            // separator consistent.
            DateTime finishTime = startTime;
            DateTime.TryParseExact(finishTime.ToString("yyyy/MM/dd 00:00:00"), "yyyy/MM/dd HH:mm:ss", null, DateTimeStyles.None, out finishTime);

            // Example: a startTime of 23:59:50 gives that day's 00:00:00. One day later is the
            // next midnight, 10 seconds away, so the result is 20 seconds. A startTime of exactly
            // 00:00:00 gives 86410 seconds.
            return (finishTime.AddDays(1) - startTime).TotalSeconds + 10; //跨日後10秒記錄日誌
        }

        /// <summary>
        /// Re-arms itself: each elapsed event calls this method again, which stops and disposes the
        /// current timer and creates one for the next midnight plus ten seconds. So
        /// _dayChangeLogTimer must already hold a timer before the first call. Each run writes the
        /// version lines and calls DeleteObsoleteLogFile with the first setting's log path and
        /// keep-days, or _defaultLogPath and zero days when there is no setting or no path.
        /// </summary>
        private void SetDayChangeTimer()
        {
            _dayChangeLogTimer.Stop();
            _dayChangeLogTimer.Dispose();

            _dayChangeLogTimer = new System.Timers.Timer(GetNextDayRemainingSeconds(DateTime.Now) * 1000);
            _dayChangeLogTimer.Elapsed += (o, e) =>
            {
                SetDayChangeTimer();
            };
            _dayChangeLogTimer.AutoReset = true;
            _dayChangeLogTimer.Enabled = true;

            WriteVersionToLog();
            ShowFenviviaSignalVersion();

            BaseSetting setting = _settingList.Values.FirstOrDefault()?.Base;
            string path = String.IsNullOrEmpty(setting?.LogPath) ? _defaultLogPath : setting.LogPath;
            DeleteObsoleteLogFile(path, setting?.LogKeepDays ?? 0);
        }

        private void WriteVersionToLog()
        {
            // The version callback may be unset or return an empty string; then only the PELRATOR
            // version line is written.
            string temp = OnRequestMCTPVersionString?.Invoke();
            if (!string.IsNullOrEmpty(temp))
            {
                InfoLog($"[MCTP]  ---版本號:[ {temp} ]---");
            }
            InfoLog($"[PELRATOR]  ---版本號:[ {Version} ]---");
        }

        /// <summary>
        /// The busy flag taken here is not released on the normal path. OnBrokerStateEvent clears
        /// it once a Connected or LogonDisconnected state is reported, and the broker load failure
        /// path clears it directly. While it is set, another Start or a Close only logs and shows a
        /// notice.
        /// </summary>
        public void Start(bool doTestConnect = false)
        {
            lock (_connectionLocker)
            {
                if (IsConnectionBusy)
                {
                    InfoLog("連線或斷線執行中:禁止連線");
                    NotificationManager.Information("連線或斷線執行中:禁止連線", 3000);
                    return;
                }
                IsConnectionBusy = true;
            }

            bool isConnect = false;
            // Re-arming the day-change timer here also writes the version lines at every
            // connection start.
            SetDayChangeTimer();

            #region --- 連線 ---

            // Rebuilt on each start from the enabled connection entries, while the wrappers
            // themselves persist in _brokerWrapperDic across starts.
            _enableBrokerDic.Clear();
            foreach (KeyValuePair<ETradeModule, SettingList.Setting> kvp in _settingList)
            {
                var Base = kvp.Value.Base;

                // Account lists are emptied and persisted before connecting, so Broker_OnAccList
                // refills them from the accounts brokers report. Inventory is wiped only in
                // Refresh update mode.
                Base.AccList.Clear();
                Base.SaveAccList();

                if (Base.InventoryCommonSetting.UpdateMode == InventoryUpdate.Refresh) Base.ClearAllInventory();               

                InfoLog($"[{kvp.Key.ToString()}] Start");
                if (kvp.Value.Base is FutureSetting)
                {
                    FutureSetting s = kvp.Value.Base as FutureSetting;
                    InfoLog($"轉倉模組內容: {s.SwitchMonthGroupList.ToString()}");
                }
                // 載入Broker連線
                foreach(var info in kvp.Value.BrokerConnectInformations)  
                {
                    string key = info.BrokerKey;
                    try
                    {   
                        if (info.Enable == true)
                        {
                            // LoadBroker returns the existing wrapper for a BrokerKey already
                            // seen, so modules that use the same broker share one wrapper. The
                            // ContainsKey check keeps one entry per key.
                            BrokerWrapper bw = LoadBroker(kvp.Value, info);
                            if (!_enableBrokerDic.ContainsKey(key))
                            {
                                _enableBrokerDic.Add(key, bw);    
                            }
                            
                        }
                    }
                    catch (System.Exception ex)
                    {
                        NotificationManager.Warning("載入Broker失敗[" + key + "]： " + ex.Message, null, 5000);
                        WarningLog("載入Broker失敗[" + key + "]： " + ex.Message + ", " + ex.GetSimplifiedStackTrace());
                        // One broker failing to load ends Start at once, so later settings and
                        // brokers are not loaded and nothing is connected. IsConnectionBusy is
                        // released before returning.
                        lock (_connectionLocker)
                        {
                            IsConnectionBusy = false;
                        }
                        return;
                    }
                }

                // 需要訊息更新AppNotify_OrderNoResponse
                foreach(var orderGroup in kvp.Value.Base.OrderGroupList)
                {
                    // Logs once per module, at the first order group with no-response protection
                    // enabled; break skips the remaining groups.
                    if(orderGroup.Value.UseNoResponse)
                    {
                        InfoLog($"[{kvp.Value.Base.Type}]已啟用下單後[{orderGroup.Value.NoResponseSeconds}]秒委託回報異常斷線保護機制。");
                        break;
                    }
                }
            }

            // 啟動連線
            foreach (var bk in _enableBrokerDic.Values.ToArray())   //2016/1/11 v12.3.24 改用ToArray避免Close()時會影響速度
            {
                // isConnect only records that at least one enabled broker exists. It is set before
                // the connect attempt, whatever that attempt's outcome.
                isConnect = true;
                CheckVerifyAndConnect(bk);
            }
            #endregion --- 連線 ---

            if (_enableBrokerDic.Count > 0)
            {
                // The timed clear settings come from the first entry in _settingList. That list is
                // non-empty here because the brokers were loaded from it.
                BaseSetting firstEnableSetting = _settingList.First().Value.Base;
                _enableClearOrder = firstEnableSetting.EnableClearOrder;
                TimeSpan ts;
                if (TimeSpan.TryParse(firstEnableSetting.TimeToClearOrder, out ts))
                {
                    // Packs the time as an HHMMSS integer so Timer_TimeJob can compare it with the
                    // clock. For example, "13:45:07" gives 13*10000 + 45*100 + 7 = 134507. An
                    // unparsable value disables the timed clear.
                    _timeToCloseOrder = ts.Hours * 10000 + (ts.Minutes * 100 + ts.Seconds);
                }
                else
                {
                    _enableClearOrder = false;
                }

                //開啟時間排程定時服務
                StartTimeJob();
            }

            if (!isConnect)
            {
                // With no enabled broker, a Disconnected state is reported after a short delay on
                // a background thread. OnBrokerStateEvent then finds no live broker, turns the
                // flag into LogonDisconnected and releases IsConnectionBusy.
                Thread thread = new Thread(() =>
                {
                    Thread.Sleep(300);
                    InfoLog("無設定連線");
                    OnBrokerStateEvent(StateFlag.Disconnected, null, "無設定連線");
                });
                thread.Start();
            }
        }

        /// <summary>
        /// 則檢查是否已驗證連線權限，如果尚未驗證則等待下單機回報驗證結果，才呼叫Broker.Connect進行連線
        /// </summary>
        /// <param name="bk"></param>
        private void CheckVerifyAndConnect(BrokerWrapper bk)
        {
            // Connecting and Connected wrappers only re-announce their state, and NotConnected
            // ones are left alone; any other state goes through verification. A Verifyed entry for
            // _SUPER_ARK_ID or for the broker's own ARK ID connects at once. Otherwise the broker
            // is queued in _waitVerifyBrokers so VerifyApi_OnLogonState can connect it later.
            string arkID = bk.Broker.ArkOrdID;

            switch (bk.State)
            {
                case StateFlag.Connecting:
                    OnBrokerStateEvent(StateFlag.Connecting, bk, "已連線，正在取得帳號");
                    return;

                case StateFlag.Connected:
                    OnBrokerStateEvent(StateFlag.Connected, bk, "連線成功");
                    return;

                case StateFlag.NotConnected:
                    break;

                default:
                    bool isVerified = false;

                    VerifyStateFlag vf;
                    if (_arkVerifyList.TryGetValue(_SUPER_ARK_ID, out vf))
                    {
                        isVerified = vf == VerifyStateFlag.Verifyed;
                    }

                    if (!isVerified && _arkVerifyList.TryGetValue(arkID, out vf))
                    {
                        isVerified = vf == VerifyStateFlag.Verifyed;
                    }

                    if (isVerified)
                    {
                        bk.VerifyState = VerifyStateFlag.Verifyed;
                        bk.Connect(true);
                        return;
                    }

                    AddWaitVerifyBrokers_ThreadSafe(bk);

                    // At this point vf always comes from the lookup by arkID, because that lookup
                    // runs whenever isVerified is false; it holds the enum default when the ID has
                    // no entry. A logon starts only when that entry is not already Verifying, so
                    // brokers sharing one ARK ID wait on the same pending logon.
                    if (vf != VerifyStateFlag.Verifying)
                    {
                        vf = VerifyStateFlag.Verifying;
                        bk.VerifyState = vf;
                        InfoLog("下單機權限驗證[" + bk.BrokerKey + "]: " + bk.Broker.ArkOrdID);
                        OnBrokerStateEvent(StateFlag.NotConnected, bk, "FENVIVIA 權限驗證中...");
                        VerifyPermissions(arkID, bk);
                    }
                    break;
            }
        }

        private void VerifyPermissions(string arkID, BrokerWrapper bk = null)
        {
            VerifyStateFlag vf;
            // Registers the ARK ID as Verifying the first time it is seen. An existing entry that
            // is not Verifyed, such as a timed-out one, keeps its value and a new logon is
            // attempted.
            lock (_arkVerifyLock)
            {
                if (_arkVerifyList.TryGetValue(arkID, out vf))
                {
                    if (vf == VerifyStateFlag.Verifyed)
                    {
                        InfoLog($"下單機驗證[{arkID}]: 權限已驗證");
                        return;
                    }
                }
                else
                {
                    _arkVerifyList.Add(arkID, VerifyStateFlag.Verifying);
                }
            }

            //控制驗證速度, 下單機需維持200ms間隔啟動驗證
            var waitSepTimepSpan = DateTime.Now - _lastVerifyTime;
            // Keeps logon starts at least 200 ms apart. For example, if the previous one started
            // 50 ms ago, the calling thread sleeps 150 ms before FunLogon.
            if (waitSepTimepSpan.TotalMilliseconds < 200)
            {
                System.Threading.Thread.Sleep((int)(200 - waitSepTimepSpan.TotalMilliseconds));
            }

            _lastVerifyTime = DateTime.Now;

            InfoLog($"下單機驗證[{arkID}]: 開始");
            // A false return marks the ID Disconnect at once. A true return leaves the entry
            // unchanged, and the final result is applied when VerifyApi_OnLogonState reports it.
            if (_verifyApi.FunLogon(arkID) == false)
            {
                _arkVerifyList[arkID] = VerifyStateFlag.Disconnect;
                WarningLog($"下單機驗證[{arkID}]: 權限驗證失敗");
                if (bk != null)
                {
                    OnBrokerStateEvent(StateFlag.Error, bk, "FENVIVIA 權限驗證失敗");
                }
            }
        }

        private void StartTimeJob()
        {
            // CloseTimeJob always leaves _timer null, so a new Windows Forms timer is created each
            // time. Its Tick runs through the message loop of the creating thread. Removing the
            // handler before adding it keeps Timer_TimeJob attached once.
            CloseTimeJob();

            lock (_timeJobLocker)
            {
                if (_timer == null)
                {
                    _timer = new System.Windows.Forms.Timer();
                }

                InfoLog("---開始TimeJob----" + DateTime.Now.ToShortTimeString());

                _timer.Tick -= Timer_TimeJob;
                _timer.Tick += new EventHandler(Timer_TimeJob);
                _timer.Interval = 1000; //時間設定為1秒
                _timer.Start();
            }
        }

        private void Timer_TimeJob(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // The current time in the same HHMMSS form as _timeToCloseOrder and CleanTime.
            // Matching is exact to the second, so an action fires only on a tick that falls inside
            // the target second.
            int targetTime = now.Hour * 10000 + now.Minute * 100 + now.Second;

            #region --- 定時平倉 ---

            //定時平倉
            if (_enableClearOrder && _timeToCloseOrder == targetTime)
            {
                CancelAllOrder();
            }

            #endregion --- 定時平倉 ---

            #region --- 清除超時(CleanTime)委託 ---

            // The scan holds _masterOrders.Lock for the whole pass, including the CancelOrder
            // calls. An exception on one order is logged and the scan continues with the next.
            lock (_masterOrders.Lock)
            {
                foreach (KeyValuePair<int, MasterOrder> kvp in _masterOrders)
                {
                    MasterOrder masterOrder = kvp.Value;
                    if (masterOrder != null)
                    {
                        try
                        {
                            if (ShouldCancelOrderByTime(masterOrder))
                            {
                                InfoLog($"清除委託時間到達: OrderID={masterOrder.OrderID}, Symbol={masterOrder.MC_SymbolName}," +
                                        $"SettingStr = {masterOrder.OrderSetting.ToString()}");

                                CancelOrder(masterOrder.OrderID);
                            }
                        }
                        catch (Exception ex)
                        {
                            WarningLog($"檢查清除委託時間發生錯誤: OrderID={masterOrder?.OrderID}, {ex.Message}");
                        }
                    }
                }
            }

            #endregion --- 清除超時(CleanTime)委託 ---
        }

        /// <summary>
        /// 判斷是否應該因時間到而取消委託
        /// </summary>
        /// <param name="masterOrder">主委託</param>
        /// <returns>是否應該取消</returns>
        private bool ShouldCancelOrderByTime(MasterOrder masterOrder)
        {
            // Returns true only when the current second equals one of the semicolon-separated
            // H:M:S entries. Example: CleanTime " 09:00:00; 13:30:05 " checked at 13:30:05 gives
            // 133005, which matches the second entry's 13*10000+30*100+5. Blank entries are
            // skipped, and malformed ones such as "9:00" are logged and skipped. Parts are not
            // range-checked, so "25:00:00" never matches.
            if (masterOrder == null)
                return false;

            string cleanTimeStr = masterOrder.OrderSetting?.CleanTime;
            cleanTimeStr = cleanTimeStr?.Trim(); // 清除首尾空格

            try
            {
                // 如果CleanTime為空或全是空白字符，則不清除
                if (string.IsNullOrWhiteSpace(cleanTimeStr))
                    return false;

                // 獲取當前時間
                DateTime now = DateTime.Now;
                // 計算當前時間的數值形式 (時分秒)
                int currentTimeValue = now.Hour * 10000 + now.Minute * 100 + now.Second;

                // 分割設定的多組時間
                string[] timeValues = cleanTimeStr.Split(';');

                //可以設定多組時間, FENVIVIA_H:FENVIVIA_M:FENVIVIA_S;FENVIVIA_H:FENVIVIA_M:FENVIVIA_S;...
                foreach (string timeStr in timeValues)
                {
                    if (string.IsNullOrWhiteSpace(timeStr))
                        continue;

                    string trimmedTimeStr = timeStr.Trim();

                    // 檢查時間格式是否有效 (HH:mm:ss)
                    string[] timeParts = trimmedTimeStr.Split(':');
                    if (timeParts.Length != 3 ||
                        !int.TryParse(timeParts[0], out int hour) ||
                        !int.TryParse(timeParts[1], out int minute) ||
                        !int.TryParse(timeParts[2], out int second))
                    {
                        InfoLog($"清除委託時間格式錯誤: OrderID={masterOrder.OrderID}, Symbol={masterOrder.MC_SymbolName}, TimeStr={trimmedTimeStr}");

                        continue;
                    }

                    // 計算目標時間的數值形式
                    int targetTimeValue = hour * 10000 + minute * 100 + second;

                    // 檢查當前時間是否等於設定時間
                    if (currentTimeValue == targetTimeValue)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                WarningLog($"檢查清除委託時間發生錯誤: OrderID={masterOrder.OrderID}, Symbol={masterOrder.MC_SymbolName}, {ex.Message}");
                return false;
            }
        }

        private void CloseTimeJob()
        {
            InfoLog("---中斷TimeJob----" + DateTime.Now.ToShortTimeString());
            lock (_timeJobLocker)
            {
                // Stops the timer and drops the reference under _timeJobLocker; the next
                // StartTimeJob builds a new one.
                if (_timer != null)
                {
                    if (_timer.Enabled)
                    {
                        _timer.Stop();
                    }
                }
                _timer = null;
            }
        }


        public void SendAppNotify_MCConnect()
        {
            // These helpers push fixed connection messages to the app through SendAppNotify as
            // Connection notifications.
            SendAppNotify(EAPPNotificationType.Connection, "Multicharts 連線完成");
        }

        public void SendAppNotify_ExecuteMCConnect()
        {
            SendAppNotify(EAPPNotificationType.Connection, "Multicharts 執行連線");
        }

        public void SendAppNotify_MCDisconnect()
        {
            SendAppNotify(EAPPNotificationType.Connection, "Multicharts 連線中斷");
        }

        /// <summary>
        /// 使用App推播提醒使用者"Multicharts 執行斷線"訊息
        /// </summary>
        public void SendAppNotify_ExecuteMCDisconnect()
        {
            SendAppNotify(EAPPNotificationType.Connection, "Multicharts 執行斷線");
        }

        #region --- 交易設定 ---

        private SettingList.SettingList CreateSettings(ETradeModule[] modules, MCKind kind, string regPath, string defaultLogPath)
        {
            // Module enablement is read from the current user's registry key at regPath, which is
            // created if missing. Only a value named after the module that equals "1" creates a
            // setting and wires its account-group, connect-test, disconnect and alarm events. For
            // MCKind.ORDER_KW, an empty result shows an error notification.
            SettingList.SettingList list = new SettingList.SettingList();

            using (var registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPath))
            {
                foreach (ETradeModule module in modules)
                {
                    var moduleFlag = registryKey.GetValue(module.ToString())?.ToString();
                    if (moduleFlag == "1")
                    {
                        var setting = list.CreateSetting(module, kind, _caption, regPath, defaultLogPath);
                        setting.OnAccountGroup += Setting_OnAccountGroup;
                        setting.OnBrokerConnectTest += Setting_OnBrokerConnectTest;
                        setting.OnDisconnectBroker += Setting_OnDisconnectBroker;
                        //存取DB歷史紀錄
                        setting.Base.AlarmManager.OnAlarmMsg += Setting_OnAlarmMsg;
                    }
                }
            }//
            if (kind == MCKind.ORDER_KW && list.Count == 0)
            {
                //沒有交易模組
                NotificationManager.Error("下單機找不到可使用的交易模組", 0);
            }

            return list;
        }
      

        private void Setting_OnDisconnectBroker(string[] brokers, bool checkOrder)
        {
            // Brokers not in _brokerWrapperDic are ignored. A broker used by at most one setting
            // is closed directly. One shared by several settings is closed only if the user
            // answers Yes; short-circuit evaluation means the dialog appears only in the shared
            // case.
            foreach (string brokerKey in brokers)
            {
                BrokerWrapper bw;
                if (_brokerWrapperDic.TryGetValue(brokerKey, out bw))
                {
                    //若連線佔用者剩於一個模式, 移除連線
                    if (bw.Settings.Count <= 1 ||
                        MessageBox.Show("[" + bw.BrokerKey + "]在證券/期貨皆為啟動狀態\n" +
                            "若關閉後將無法進行交易\n\n是否中斷連線？", "切斷交易連線",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation)
                         == DialogResult.Yes)
                    {
                        CloseBroker(bw, checkOrder);
                    }
                }
            }
        }

        private void Setting_OnAlarmMsg(int tradeId, string[] orderAccts, BaseSetting setting, OrderAlarmInfo orderAlarm, AccountAlarmInfo[] accountAlarms, string alarmMessage)
        {
        }


        private void Setting_OnBrokerConnectTest(SettingList.Setting set, Setting.BrokerConnect.BrokerConnectInformation info)
        {

        }

        private void Setting_OnAccountGroup(string settingName, Dictionary<string, Setting.OrderAccount.OrderAccountGroup> list)
        {

        }

        #endregion --- 交易設定 ---

        /// <summary>
        /// 取得所有模組設定之模式名稱集合
        /// </summary>
        /// <returns></returns>
        public Dictionary<ETradeModule, string[]> GetSettingModeNames()
        {
            Dictionary<ETradeModule, string[]> ret = new Dictionary<ETradeModule, string[]>();
            foreach (var kvp in _settingList)
            {
                ret.Add(kvp.Key, kvp.Value.Base.OrderModeNames);
            }
            return ret;
        }

        /// <summary>
        /// 取得模組設定之模式名稱集合
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public string[] GetSettingModeNames(ETradeModule module)
        {
            SettingList.Setting set = null;
            if (_settingList.TryGetValue(module, out set))
            {
                return set.Base.OrderModeNames;
            }
            // Returns null, not an empty array, when the module has no setting.
            return null;
        }


        #region --- Broker ---

        private BrokerWrapper LoadBroker(SettingList.Setting setting, Setting.BrokerConnect.BrokerConnectInformation info)
        {
            // One wrapper per BrokerKey is kept in _brokerWrapperDic across starts. Its
            // connection, account, order, deal and query events are attached only when it is first
            // created. A reload therefore updates the connection info and merges time jobs without
            // adding handlers twice.
            InfoLog($"載入Broker {setting.Base.Type} {info.Broker}");
            BrokerWrapper bw;
            if (!_brokerWrapperDic.TryGetValue(info.BrokerKey, out bw))
            {
                // 建立物件
                bw = new BrokerWrapper(info, _logger);
                bw.OnConnectState += Broker_OnConnectState;
                bw.OnAccList += Broker_OnAccList;
                bw.OnOrderReply += Borker_OnOrderReply;
                bw.OnDealReply += Bk_OnDealReply;
                bw.OnQueryInventoryReply += Broker_OnQueryInventoryReply;
                bw.OnQueryOrderReply += Broker_OnQueryOrderReply;
                _brokerWrapperDic.Add(bw.BrokerKey, bw);
            }
            else
            {
                //已經有此Broker描述，更新其資訊
                bw.ConnectInformation = info;
                bw.MergeTimeJobs(info.TimeJobs);
            }

            // Membership in bw.Settings decides whether this setting gets the connect-state entry
            // and its inventory handlers; a setting already listed gets neither again.
            if (!bw.Settings.Contains(setting))
            {
                setting.AddBrokerConnectState(bw.BrokerKey, bw);

                bw.OnDealReply += setting.UpdateInventory;
                bw.OnQueryInventoryReply += setting.LoadInventory;
            }
            return bw;
        }
        #endregion --- Broker ---

        #region --- Broker 主機連線狀態 ---

        private void Broker_OnConnectState(StateFlag flag, string message, BrokerWrapper broker)
        {
            // Each broker report is evaluated for the whole channel, pushed to the app as a
            // connection notice, and followed by a connection broadcast.
            OnBrokerStateEvent(flag, broker, message);
            SendAppNotify(EAPPNotificationType.Connection, broker.BrokerKey + ":" + flag.GetEnumDescription() + " - " + message);
            BroadcastAPPData_SubscribeConnect();
        }

        /// <summary>
        /// Set true only when every enabled broker is Connected, and false when OnBrokerStateEvent
        /// treats the channel as down.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            private set { _isConnected = value; }
        }//

        private void OnBrokerStateEvent(StateFlag flag, BrokerWrapper bw, string message)
        {
            // Folds one broker's report into a channel-wide state. Example with enabled brokers A
            // and B: A reports Connected while B is still Connecting, so the method returns early
            // and IsConnectionBusy stays set. When B also reports Connected, IsConnected becomes
            // true, the busy flag clears and OnBrokerState is raised.
            string brokerKey = "";
            string brokerID = "";
            string connectHost = "";
            string connectID = "";

            if (bw != null)
            {
                brokerKey = bw.BrokerKey;
                brokerID = bw.Broker.BrokerID;
                connectHost = bw.ConnectHost;
                connectID = bw.ConnectID;
            }

            InfoLog($"連線狀態[{flag}]: BrokerKey={brokerKey}, ConnectHost={connectHost}, ConnectID={connectID}, Msg={message}");

            // A deferred query, so each use below re-reads the brokers' current states.
            var enableBrokers = _enableBrokerDic.Values.Where(b => b.ConnectInformation.Enable);

            switch (flag)
            {
                case StateFlag.Connected: //已連線
                    if (enableBrokers.Any(b => b.State != StateFlag.Connected))
                        return;

                    //所有BKROKER全部是Connected才發送事件通知App
                    IsConnected = true;

                    break;

                case StateFlag.Connecting: // 連線中
                case StateFlag.NotConnected: // 初始狀態
                    // Once the channel is connected, later Connecting or NotConnected reports are
                    // not forwarded.
                    if (IsConnected)
                        return;

                    break;

                case StateFlag.Error://錯誤
                case StateFlag.AccError://帳號取得失敗
                case StateFlag.Disconnected://斷線
                case StateFlag.TimeoutDisconnected://逾時斷線
                case StateFlag.LogonDisconnected://驗證斷線
                    //因為log7015可能於其他Session 重新LOGON, 故有其他狀態須判斷, 例如 NoPermission(BrokerId錯誤)

                    bool isAllBrokerDisConnect = enableBrokers.Any(o => (o.State == StateFlag.NotConnected ||
                                                            o.State == StateFlag.Connecting ||
                                                            o.State == StateFlag.Connected));

                    // The condition is true when any enabled broker is still NotConnected,
                    // Connecting or Connected. In that case the report only raises a warning
                    // (skipped for logon disconnects), and the channel stays up.
                    if (isAllBrokerDisConnect)
                    {
                        if (flag != StateFlag.LogonDisconnected && bw.State != StateFlag.LogonDisconnected)
                        {
                            NotificationManager.Warning(bw.Broker.BrokerDesc + " 連線發生問題!: " + message, 30000);
                        }
                        return;
                    }

                    //交易通道已離線
                    flag = StateFlag.LogonDisconnected;
                    CloseTimeJob();
                    CancelWashOrder();
                    WarningLog("CSTC已離線");

                    OnPELRATORDisconnected();

                    IsConnected = false; //1.斷線時會發此事件, 但App對此事件無作什麼事，所以這裏還是有在處理
                    break;

                default:
                    break;
            }//

            //最後根據連線狀況鎖定設定視窗(只能觀看不能設定)
            BaseSetting.LockFormOpen(flag != StateFlag.LogonDisconnected);

            lock (_connectionLocker)
            {
                // Only a settled state clears the busy flag: Connected with all brokers up, or
                // LogonDisconnected. Intermediate reports keep Start and Close blocked.
                IsConnectionBusy = !(flag == StateFlag.Connected || flag == StateFlag.LogonDisconnected);
            }
            OnBrokerState?.Invoke(flag, message);
        }

        #endregion --- Broker 主機連線狀態 ---

        #region --- 取得帳號 ---

        public string[] GetAccountList()
        {
            // Builds the union of account keys reported by enabled brokers, read under each
            // wrapper's Acclist_Lock, and the accounts configured in every setting's
            // OrderAccountList. The HashSet drops duplicates, and the result has no defined order.
            HashSet<string> set = new HashSet<string>();
            foreach (KeyValuePair<string, BrokerWrapper> kvp in _enableBrokerDic)
            {
                lock (kvp.Value.Acclist_Lock)
                {
                    if (kvp.Value.Acclist != null)
                    {
                        foreach (AccRec acc in kvp.Value.Acclist)
                        {
                            set.Add(acc.AccKey);
                        }
                    }
                }
            }

            foreach (var kvp in _settingList)
            {
                foreach (string acc in kvp.Value.Base.OrderAccountList.Keys)
                {
                    set.Add(acc);
                }
            }
            return set.ToArray();
        }

        private void Broker_OnAccList(AccRecs accs, string errmsg, BrokerWrapper broker)
        {
            // A null account list becomes an empty array, so it takes the error branch and
            // subscribers still receive an array.
            string[] accNos = (accs == null) ? new string[0] : accs.Select(a => a.AccKey).ToArray();

            if (errmsg == "" && accNos.Length > 0)
            {
                List<AppUserInfo> userList = new List<AppUserInfo>();
                string stockAndFuture = "";
                // Kind is "0" for ORDER_KW, "1" for the listed kinds, and empty for any other
                // kind.
                switch (_mcKind)
                {
                    case MCKind.ORDER_KW:
                        stockAndFuture = "0";
                        break;

                    case MCKind.STOCK_MC_PLUS:
                    case MCKind.FUTURE_MC_PLUS:
                    case MCKind.FUTURE_ALPHA:
                    case MCKind.FUTURE_CLASSIC:
                    case MCKind.STOCK_NEO:
                    case MCKind.FUTURE_NEO:
                    case MCKind.FUTURE_OPTION_CLASSIC:
                    case MCKind.FUTURE_OPTION_NEO:
                        stockAndFuture = "1";
                        break;

                    default:
                        break;
                }

                foreach (string acc in accNos)
                {
                    AppUserInfo user = new AppUserInfo();
                    user.BrokerID = broker.Broker.BrokerID;
                    user.ConnectionID = broker.Broker.ArkOrdID;
                    user.userID = broker.ConnectID;
                    user.PW = broker.SecurePwdForApp;
                    user.userAccount = acc;
                    user.Kind = stockAndFuture;
                    userList.Add(user);
                }

                foreach (SettingList.Setting setting in broker.Settings)
                {
                    BaseSetting Base = setting.Base;

                    #region --- 傳送登入訊息至App ---

                    // The same user list is sent once for every setting attached to this broker
                    // that has app sending enabled.
                    if (Base.AppSetting.AppSend)
                    {
                        InfoLog($"App推播- AppSender.SendUserInfoMsg: UserListCount={userList.Count}");

                        string ret = _appSender.SendUserInfoMsg(userList);
                        InfoLog($"App推播- AppSender.SendUserInfoMsg Result: {ret}");
                    }

                    #endregion --- 傳送登入訊息至App ---

                    List<AccRec> list = Base.AccList;

                    // Accounts are appended only if not already in the setting's list, and the
                    // list is persisted afterwards.
                    foreach (AccRec acc in accs)
                    {
                        if (!list.Contains(acc))
                        {
                            list.Add(acc);
                        }
                    }
                    Base.SaveAccList();
                }
            }
            else
            {
                WarningLog($"[{broker.BrokerKey}] 取得帳號錯誤: AcctCnt={accNos.Length}, Msg={errmsg}");
            }

            // Raised on success and on failure alike, passing errmsg through unchanged.
            OnAccountList?.Invoke(broker.Broker.BrokerID, accNos, errmsg);
        }

        #endregion --- 取得帳號 ---

        #region --- KWAYORDER驗證 ---

        private void VerifyApi_OnLogonState(string Account, string Pass, string sBrokerNo, int iState, string sMsg)
        {
            // Handles the result of a permission logon. The switch maps iState to a verify flag, a
            // broker state and a message, and any code not listed counts as Disconnect. sBrokerNo
            // carries the ARK ID, and reports for IDs that VerifyPermissions never registered are
            // ignored.
            VerifyStateFlag flag;//下單機驗證傳回值
            StateFlag pelratorFlag;//CSTC狀態值
            string message;
            switch (iState)
            {
                case 5:
                    flag = VerifyStateFlag.Verifyed;
                    pelratorFlag = StateFlag.NotConnected;
                    message = "Broker 連線中...";
                    break;

                case 30:
                    flag = VerifyStateFlag.NoPermission;
                    pelratorFlag = StateFlag.Disconnected;
                    message = "FENVIVIA 權限失效";
                    break;

                case 33:
                    flag = VerifyStateFlag.TickOut;
                    pelratorFlag = StateFlag.LogonDisconnected;
                    message = "FENVIVIA 權限重複登入，遭剔除";
                    break;

                case -97:
                    flag = VerifyStateFlag.ServiceError;
                    pelratorFlag = StateFlag.LogonDisconnected;
                    message = "FENVIVIA 驗證伺服器錯誤";
                    break;

                case -98:
                    flag = VerifyStateFlag.Timeout;
                    pelratorFlag = StateFlag.LogonDisconnected;
                    message = "FENVIVIA 權限驗證逾時";
                    break;

                default:
                    flag = VerifyStateFlag.Disconnect;
                    pelratorFlag = StateFlag.Disconnected;
                    message = "FENVIVIA 權限無法連線";
                    break;
            }

            InfoLog($"下單機驗證 [{sBrokerNo}]：Account={Account}, BrokerNo={sBrokerNo}, iState={iState}, Msg={sMsg}");

            string arkId = sBrokerNo; //sBrokerNo為ARK訂單編號

            //ARK訂單編號, 逆查下單機選擇下有哪些連線線路並關閉
            if (!_arkVerifyList.ContainsKey(arkId)) return;
            _arkVerifyList[arkId] = flag;

            // A snapshot of the waiting queue, so removing brokers from it in the loop below does
            // not disturb the iteration.
            BrokerWrapper[] waitConnBrokers = _waitVerifyBrokers.ToArray(); //介面轉接下單機broker

            if (flag == VerifyStateFlag.Verifyed)// 權限驗證成功
            {
                InfoLog("下單機驗證成功 [" + sBrokerNo + "]");

                // Every waiting broker on this ARK ID is connected. An exception while connecting
                // one is logged, and the rest still proceed.
                foreach (BrokerWrapper bk in waitConnBrokers) //逆查CSTC持有下單機控制項
                {
                    if (bk.Broker.ArkOrdID == arkId)
                    {
                        try
                        {
                            InfoLog($"下單機驗證成功[{sBrokerNo}]: {bk.BrokerKey} 開始連線, CurrentThread={Thread.CurrentThread.ManagedThreadId}");

                            bk.VerifyState = flag;
                            OnBrokerStateEvent(pelratorFlag, bk, message);
                            RemoveWaitVerifyBrokers_ThreadSafe(bk);
                            bk.Connect(true);//啟動下單機連線
                        }
                        catch (System.Exception ex)
                        {
                            WarningLog($"下單機連線錯誤[{sBrokerNo}]:BrokerNo={sBrokerNo}, CurrentThread={Thread.CurrentThread.ManagedThreadId}, {ex.GetSimplifiedStackTrace()}");
                        }
                    }
                }
            }
            else if (flag == VerifyStateFlag.NoPermission || flag == VerifyStateFlag.TickOut || flag == VerifyStateFlag.ServiceError)
            {
                //Error訊息: NoPermission(無權限), TickOut(有位置被搶走), ServiceError(伺服器錯誤)

                BrokerWrapper bk = waitConnBrokers.FirstOrDefault(o => o.Broker.ArkOrdID == arkId);
                // Only the first waiting broker on this ARK ID is named in the warning, while the
                // loop below disconnects every enabled broker, whatever its ARK ID. Timeout and
                // Disconnect results match neither branch and are only recorded in _arkVerifyList.
                if (bk != null)
                {
                    NotificationManager.Warning(bk.ConnectInformation.BrokerName + $" 下單機驗證失敗[{flag}]：Account={Account}, Msg={sMsg}", "中斷連線", 0);
                }

                //全連線關閉下單機
                foreach (BrokerWrapper bw in _enableBrokerDic.Values)
                {
                    try
                    {
                        string msg = $"下單機驗證失敗，中斷連線[{bw.BrokerKey}({flag})]：{sMsg}";
                        InfoLog(msg);

                        bw.VerifyState = flag;//驗證狀態
                        bw.Disconnect();
                    }
                    catch (System.Exception ex)
                    {
                        WarningLog($"下單機離線錯誤:BrokerNo={sBrokerNo}, {ex.GetSimplifiedStackTrace()}");
                    }
                }

                OnBrokerState?.Invoke(StateFlag.Error, $"下單機驗證失敗: Account={Account}");
            }
        }

        #endregion --- KWAYORDER驗證 ---

        #region --- 委託相關 ---

        /// <summary>
        /// KW主機連線斷線(KW約於14:50斷線),將委託員(下單機)主委託狀態皆設為LogonDisconnected並移除
        /// (註:此作業會同時發送OnMasterOrderDataChanged通知新狀態)
        /// </summary>
        public void OnPELRATORDisconnected()
        {
            // Sets every master order to MasterOrderState.Null and announces it through
            // OnMasterOrderDataChanged, all under _masterOrders.Lock. IDs are collected first, so
            // removal waits until the enumeration has finished.
            lock (_masterOrders.Lock)
            {
                List<int> removeList = new List<int>();
                foreach (var kvp in _masterOrders)
                {
                    kvp.Value.State = MasterOrderState.Null;
                    removeList.Add(kvp.Value.OrderID);
                    OnMasterOrderDataChanged(kvp.Value);
                }
                foreach (int id in removeList)
                {
                    CheckMasterOrdersRemove(id);
                }
            }
        }

        #endregion --- 委託相關 ---

        #region --- 訂單關閉 ---

        public void Close()
        {
            // Uses the same busy guard as Start, and each setting is handled separately. A setting
            // with DisconnectDeny only warns and clears the busy flag. Otherwise each broker the
            // setting contains is closed with its CheckOrderDisconnect option, and the flag stays
            // set until OnBrokerStateEvent reports a settled state.
            lock (_connectionLocker)
            {
                if (IsConnectionBusy)
                {
                    InfoLog("連線或斷線執行中:禁止斷線");
                    NotificationManager.Information("連線或斷線執行中:禁止斷線", 3000);
                    return;
                }
                IsConnectionBusy = true;
            }

            // 因為速度慢改為暫時存取 這兩會對 _settingList, _enableBrokerDic 進行迭帶修改
            BrokerWrapper[] allBooker = _enableBrokerDic.Values.ToArray();
            foreach (var kvp in _settingList.Values)
            {
                BaseSetting setting = kvp.Base;

                bool checkOrder = false;
                if (setting.Common.DisconnectDeny)
                {
                    string msg = $"{setting.Type.ToString()}-禁止MC切斷連線, 如有需要請手動斷線!";
                    InfoLog(msg);
                    NotificationManager.Warning(msg, 5000);
                    IsConnectionBusy = false;
                }
                else
                {
                    checkOrder = setting.Common.CheckOrderDisconnect;
                    foreach (BrokerWrapper bk in allBooker)
                    {
                        //只對當前設定視窗下的模式內含的Broker進行斷線
                        if (setting.ContainsBroker(bk.BrokerKey))
                        {
                            CloseBroker(bk, checkOrder);
                        }
                    }
                }
            }
        }

        #endregion --- 訂單關閉 ---
    }
}
