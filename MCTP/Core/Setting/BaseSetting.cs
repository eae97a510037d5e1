/*
 * Holds one module's trading settings in memory and mirrors them to a registry key under the
 * current user. The constructor sets RegistryPath and then calls LoadRegistry. Each Load method
 * reads one subkey through Read, ReadBool or ReadInt, which write the default of any missing
 * value, so a first start fills the key with defaults. The matching Save methods write the values
 * back, and each section is saved on its own. Every live instance sits in a static list, so a
 * connection's time jobs can be copied to the connections with the same broker key in the other
 * settings until the instance is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Core.BaseBroker;
using EvbeLia.JsonSupport;
using Core.Setting.Alarm;
using Core.Setting.BrokerConnect;
using Core.Setting.Future.StrikePrice;
using Core.Setting.Inventory;
using Core.Setting.OrderAccount;

namespace Core.Setting
{
    /// <summary>
    /// The trading settings of one module (證券 or 期貨), kept in the registry key
    /// "regPath\Stock" or "regPath\Future" under HKEY_CURRENT_USER. Loading writes the defaults
    /// of every value that is not there yet.
    /// </summary>
    public class BaseSetting : IDisposable
    {
        /// <summary>
        /// Every constructed setting that has not been disposed. Always locked before use, because
        /// the constructor, Dispose and SyncConnectInformationTimeJobs may run on different
        /// threads.
        /// </summary>
        private static readonly List<BaseSetting> _settings = new List<BaseSetting>();

        /// <summary>
        /// Set by the order engine from the broker state: true while a broker is logged on. Kept
        /// for whatever opens the setting forms; nothing in the program opens them yet.
        /// </summary>
        public static bool IsFormOpenLocked { get; private set; }

        public static void LockFormOpen(bool locked)
        {
            IsFormOpenLocked = locked;
        }

        /// <summary>
        /// Gives every connection with the same broker key, in every setting, the time jobs of the
        /// given setting's connection, and saves the settings changed.
        /// </summary>
        public static void SyncConnectInformationTimeJobs(BaseSetting setting)
        {
            // The lock keeps a setting from being added or removed while the list is walked. The
            // lock is held across the registry writes.
            lock (_settings)
            {
                foreach (BrokerConnectInformation info in setting.BrokerConnectInformations)
                {
                    // The source setting is left out, so its own connections are neither
                    // overwritten nor saved here.
                    foreach (BaseSetting other in _settings.Where(s => s != setting))
                    {
                        bool changed = false;
                        foreach (BrokerConnectInformation same in other.BrokerConnectInformations.Where(i => i.BrokerKey == info.BrokerKey))
                        {
                            // Each match gets its own copy of the list, so a later edit to one
                            // connection's jobs does not show up in another's.
                            same.TimeJobs = new SortedList<int, string>(info.TimeJobs);
                            changed = true;
                        }
                        // Only settings that had a matching connection are written back. Without a
                        // match, for example when no other setting uses the broker, nothing is
                        // saved.
                        if (changed)
                            other.SaveBrokerConnect();
                    }
                }
            }
        }

        /// <summary>
        /// Clicks on the settings menu's icons, handled by the order engine.
        /// </summary>
        public delegate void IconClick();
        public event IconClick OnNotifyBindIconClick;
        public event IconClick OnOrderShowIconClick;
        public event IconClick OnStrategyIconClick;
        public event IconClick OnReloadSymbClick;
        public event IconClick OnAppSettingIconClick;
        public event IconClick OnWebApiConnectIconClick;

        /// <summary>
        /// Called with an order id and the latest price while that order is being washed.
        /// </summary>
        public Action<int, double> OnWashPriceRecieve;

        /// <summary>
        /// The orders being washed, by order id, with their wash parameters.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<int, Core.Strategy.WashParamViewModel> WashOrders { get; }
            = new System.Collections.Concurrent.ConcurrentDictionary<int, Core.Strategy.WashParamViewModel>();

        public void OnBeginWashOrder(int orderId, Core.Strategy.WashParamViewModel washParam)
        {
            // A second call for the same order id replaces the earlier wash parameters.
            WashOrders[orderId] = washParam;
        }

        public void OnCancelWashOrder(int orderId)
        {
            Core.Strategy.WashParamViewModel washParam;
            // Removing an id that is not being washed does nothing.
            WashOrders.TryRemove(orderId, out washParam);
        }

        /// <summary>
        /// Called when the app service's sign-in or settings change, for the menu's web API icons.
        /// </summary>
        public Action OnUpdateWebApiMenuIcons;

        public void CallUpdateWebApiMenuIcons()
        {
            OnUpdateWebApiMenuIcons?.Invoke();
        }

        public string RegistryPath { get; private set; }
        public SettingType Type { get; private set; }
        public MCKind MultiChartsKind { get; private set; }
        public string MCTPCaption { get; private set; }
        public string DefaultLogPath { get; private set; }

        /// <summary>
        /// Shown in 【】 in front of each setting form's title.
        /// </summary>
        public string TitleFlag => Type == SettingType.Stock ? "證券" : "期貨";

        public CommonSetting Common { get; } = new CommonSetting();
        public AppSetting AppSetting { get; } = new AppSetting();
        public AlarmSetting AlarmSetting { get; } = new AlarmSetting();
        public AlarmManager AlarmManager { get; }
        public OrderGroupList.OrderGroupList OrderGroupList { get; } = new OrderGroupList.OrderGroupList();
        public List<BrokerConnectInformation> BrokerConnectInformations { get; } = new List<BrokerConnectInformation>();
        public Dictionary<string, OrderAccountInfo> OrderAccountList { get; } = new Dictionary<string, OrderAccountInfo>();
        public Dictionary<string, OrderAccountGroup> OrderAccountGroupList { get; } = new Dictionary<string, OrderAccountGroup>();
        public List<AccRec> AccList { get; } = new List<AccRec>();
        public InventoryCommonSetting InventoryCommonSetting { get; } = new InventoryCommonSetting();
        public InventoryGroup InventoryGroup { get; } = new InventoryGroup();
        public Dictionary<string, SymbolGroup.SymbolGroup> SymbolGroupList { get; } = new Dictionary<string, SymbolGroup.SymbolGroup>();

        /// <summary>
        /// Strike steps by option prefix, from the "StrikePrice" key (prefix = step).
        /// </summary>
        public Dictionary<string, StrikePriceMode> StrikePriceModelGroup { get; } = new Dictionary<string, StrikePriceMode>();

        public string LogPath { get; set; }
        public int LogKeepDays { get; set; }

        private bool _writeWashLog;
        public bool WriteWashLog
        {
            get { return _writeWashLog; }
            set
            {
                _writeWashLog = value;
                // The flag is also copied to the process-wide GlobalData whenever it is set,
                // including when LoadLogInformation sets it.
                GlobalData.GlobalData.GetInstance().IsWriteWashLog = value;
            }
        }

        /// <summary>
        /// Cancel every open order daily at TimeToClearOrder ("HH:mm:ss").
        /// </summary>
        public bool EnableClearOrder { get; set; }
        /// <summary>
        /// Defaults to empty. LoadRegistry replaces it with the stored value, which is empty on a
        /// first start.
        /// </summary>
        public string TimeToClearOrder { get; set; } = "";

        /// <summary>
        /// A fresh array of the order group names on each read, so changing the array does not
        /// change the groups.
        /// </summary>
        public string[] OrderModeNames => OrderGroupList.Keys.ToArray();

        public BaseSetting(SettingType type, MCKind kind, string caption, string regPath, string defaultLogPath)
        {
            Type = type;
            MultiChartsKind = kind;
            MCTPCaption = caption;
            DefaultLogPath = defaultLogPath;
            // The enum name is appended, so a futures setting built with regPath P uses the key
            // P\Future.
            RegistryPath = regPath + "\\" + type;
            // Built before LoadRegistry, because LoadAlarm hands the alarm key to this manager.
            AlarmManager = new AlarmManager(this);
            LoadRegistry();
            // The setting joins the synchronisation list only after it has fully loaded, so no
            // sync sees it half read.
            lock (_settings)
                _settings.Add(this);
        }

        private RegistryKey OpenKey(string subKey = null)
        {
            // CreateSubKey opens the key or creates it when missing, so loading also creates every
            // subkey that has not been there before.
            return Registry.CurrentUser.CreateSubKey(subKey == null ? RegistryPath : RegistryPath + "\\" + subKey);
        }

        /// <summary>
        /// A missing value is written back as the default's string and returned. A value that is
        /// present is returned as its string form, whatever its registry type.
        /// </summary>
        private static string Read(RegistryKey key, string name, object defaultValue)
        {
            object value = key.GetValue(name);
            if (value == null)
            {
                key.SetValue(name, defaultValue.ToString());
                return defaultValue.ToString();
            }
            return value.ToString();
        }

        private static bool ReadBool(RegistryKey key, string name, bool defaultValue)
        {
            // Only the exact string "1" counts as true, so a stored "true" or "2" reads as false.
            return Read(key, name, defaultValue ? "1" : "0") == "1";
        }

        private static int ReadInt(RegistryKey key, string name, int defaultValue)
        {
            int value;
            // A stored value that does not parse, such as "abc", gives the default. The stored
            // text is left as it is, because Read only writes when the value is absent.
            return int.TryParse(Read(key, name, defaultValue), out value) ? value : defaultValue;
        }

        private static string Flag(bool value)
        {
            return value ? "1" : "0";
        }

        public void LoadRegistry()
        {
            using (RegistryKey key = OpenKey())
            {
                EnableClearOrder = ReadBool(key, "EnableClearOrder", false);
                TimeToClearOrder = Read(key, "TimeToClearOrder", "");
                // Without any group no order can be placed, so a first start gets one that uses
                // the default order setting for every symbol.
                OrderGroupList.Load(Read(key, "OrderGroup", "Default[" + new OrderGroup { UseDefault = true, DefaultSetting = OrderGroup.DefaultSettingBuildString } + "]"));
            }
            // All flags default to off except CheckOrderDisconnect, which defaults to on.
            // WashPriceRange defaults to 0.
            using (RegistryKey key = OpenKey("Common"))
            {
                Common.DisconnectDeny = ReadBool(key, "DisconnectDeny", false);
                Common.CheckOrderDisconnect = ReadBool(key, "CheckOrderDisconnect", true);
                Common.CheckWashPriceRange = ReadBool(key, "CheckWashPriceRange", false);
                Common.WashPriceRange = ReadInt(key, "WashPriceRange", 0);
                Common.VerifyOnStart = ReadBool(key, "VerifyOnStart", false);
                Common.SendApp = ReadBool(key, "SendApp", false);
            }
            // These helpers open their own subkeys (Log, App, Alarm, AccList) or read values of
            // the module key (Connect, OrderAccount).
            LoadLogInformation();
            LoadAppSend();
            LoadAlarm();
            LoadBrokerConnect();
            LoadOrderAccounts();
            LoadAccList();
            using (RegistryKey key = OpenKey("Inventory"))
            {
                // The stored number is cast straight to the enum. When the value is missing it
                // defaults to Refresh.
                InventoryCommonSetting.UpdateMode = (InventoryUpdate)ReadInt(key, "UpdateMode", (int)InventoryUpdate.Refresh);
            }
            using (RegistryKey key = OpenKey("Inventory\\List"))
                InventoryGroup.Load(key);
            using (RegistryKey key = OpenKey("SymbolGroup"))
            {
                // Cleared first, so a reload drops groups whose values were deleted. Every value
                // name is a group name, and its string is handed to SymbolGroup as is.
                SymbolGroupList.Clear();
                foreach (string name in key.GetValueNames())
                    SymbolGroupList[name] = new SymbolGroup.SymbolGroup(key.GetValue(name)?.ToString());
            }
            using (RegistryKey key = OpenKey("StrikePrice"))
            {
                StrikePriceModelGroup.Clear();
                foreach (string name in key.GetValueNames())
                {
                    double step;
                    // Parsed with the invariant culture, so "2.5" means two and a half under any
                    // locale. A value that does not parse, such as "x", is skipped silently and is
                    // not rewritten.
                    if (double.TryParse(key.GetValue(name)?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out step))
                        StrikePriceModelGroup[name] = new StrikePriceMode(step);
                }
            }
        }

        /// <summary>
        /// Writes the module key and the Common, Log and App subkeys, then the connections. Alarm
        /// settings and the account list are saved only through SaveAlarm and SaveAccList, and
        /// inventory only through ClearAllInventory.
        /// </summary>
        public void SaveRegistry()
        {
            using (RegistryKey key = OpenKey())
            {
                key.SetValue("EnableClearOrder", Flag(EnableClearOrder));
                key.SetValue("TimeToClearOrder", TimeToClearOrder ?? "");
                // The group list is written as its ToString form, the same text that
                // OrderGroupList.Load reads back.
                key.SetValue("OrderGroup", OrderGroupList.ToString());
            }
            using (RegistryKey key = OpenKey("Common"))
            {
                key.SetValue("DisconnectDeny", Flag(Common.DisconnectDeny));
                key.SetValue("CheckOrderDisconnect", Flag(Common.CheckOrderDisconnect));
                key.SetValue("CheckWashPriceRange", Flag(Common.CheckWashPriceRange));
                key.SetValue("WashPriceRange", Common.WashPriceRange.ToString());
                key.SetValue("VerifyOnStart", Flag(Common.VerifyOnStart));
                key.SetValue("SendApp", Flag(Common.SendApp));
            }
            using (RegistryKey key = OpenKey("Log"))
            {
                // A null path is stored as empty, which LoadLogInformation treats as
                // DefaultLogPath.
                key.SetValue("LogPath", LogPath ?? "");
                key.SetValue("LogKeepDays", LogKeepDays.ToString());
                key.SetValue("WriteWashLog", Flag(WriteWashLog));
            }
            using (RegistryKey key = OpenKey("App"))
                key.SetValue("AppSend", Flag(AppSetting.AppSend));
            SaveBrokerConnect();
        }

        /// <summary>
        /// An empty log path means DefaultLogPath.
        /// </summary>
        public void LoadLogInformation()
        {
            using (RegistryKey key = OpenKey("Log"))
            {
                LogPath = Read(key, "LogPath", "");
                // Logs are kept 7 days when nothing is stored.
                LogKeepDays = ReadInt(key, "LogKeepDays", 7);
                WriteWashLog = ReadBool(key, "WriteWashLog", false);
            }
        }

        public void LoadAppSend()
        {
            using (RegistryKey key = OpenKey("App"))
                AppSetting.AppSend = ReadBool(key, "AppSend", false);
        }

        private void LoadAlarm()
        {
            using (RegistryKey key = OpenKey("Alarm"))
            {
                // The stored ints are cast to uint. The fuse defaults to 1 and the alarm count to
                // 0.
                AlarmSetting.FuseValue = (uint)ReadInt(key, "FuseValue", 1);
                AlarmSetting.AlarmCount = (uint)ReadInt(key, "AlarmCount", 0);
                AlarmSetting.NoticeVoice = ReadBool(key, "NoticeVoice", false);
                AlarmSetting.VoicePath = Read(key, "VoicePath", "");
                AlarmSetting.SendApp = ReadBool(key, "SendApp", false);
                // The manager reads its own values from the same Alarm key after the fixed ones.
                AlarmManager.Load(key);
            }
        }

        public void SaveAlarm()
        {
            using (RegistryKey key = OpenKey("Alarm"))
            {
                key.SetValue("FuseValue", AlarmSetting.FuseValue.ToString());
                key.SetValue("AlarmCount", AlarmSetting.AlarmCount.ToString());
                key.SetValue("NoticeVoice", Flag(AlarmSetting.NoticeVoice));
                key.SetValue("VoicePath", AlarmSetting.VoicePath ?? "");
                key.SetValue("SendApp", Flag(AlarmSetting.SendApp));
                // The manager writes its values into the same key, matching AlarmManager.Load.
                AlarmManager.Save(key);
            }
        }

        /// <summary>
        /// The module key's "Connect" value: the connections as a JSON list.
        /// </summary>
        private void LoadBrokerConnect()
        {
            // Cleared before reading, so a failed or null deserialisation leaves no connections
            // rather than stale ones.
            BrokerConnectInformations.Clear();
            using (RegistryKey key = OpenKey())
            {
                // A missing value is stored as "[]", an empty JSON list.
                var list = JsonHelper.Deserialize<List<BrokerConnectInformation>>(Read(key, "Connect", "[]"));
                if (list != null)
                    BrokerConnectInformations.AddRange(list);
            }
        }

        /// <summary>
        /// Rewrites the whole Connect value from the current list. SyncConnectInformationTimeJobs
        /// also calls this on the other settings.
        /// </summary>
        private void SaveBrokerConnect()
        {
            using (RegistryKey key = OpenKey())
                key.SetValue("Connect", JsonHelper.Serialize(BrokerConnectInformations));
        }

        /// <summary>
        /// The module key's "OrderAccount" value: "name[account key]name[account key]";
        /// "OrderAccountGroup": group name = account names joined by ';'.
        /// </summary>
        private void LoadOrderAccounts()
        {
            OrderAccountList.Clear();
            OrderAccountGroupList.Clear();
            using (RegistryKey key = OpenKey())
            {
                // The value is read with GetValue, not Read, so a missing value is not created.
                // For "A[k1]B[k2]", splitting on ']' gives "A[k1]", "B[k2]" and "". Each splits on
                // '[' into two parts, and the trailing empty one (one part) is dropped. A repeated
                // name keeps its last key.
                foreach (string[] parts in (key.GetValue("OrderAccount")?.ToString() ?? "").Split(']').Select(e => e.Split('[')).Where(p => p.Length == 2))
                    OrderAccountList[parts[0]] = new OrderAccountInfo { Key = parts[1] };
            }
            using (RegistryKey key = OpenKey("OrderAccountGroup"))
            {
                foreach (string name in key.GetValueNames())
                {
                    OrderAccountGroup group = new OrderAccountGroup();
                    // Group members are looked up by account name. Names not in OrderAccountList
                    // are dropped, so a group refers only to loaded accounts and shares their
                    // OrderAccountInfo objects.
                    foreach (string account in (key.GetValue(name)?.ToString() ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        OrderAccountInfo info;
                        if (OrderAccountList.TryGetValue(account, out info))
                            group[account] = info;
                    }
                    // A group is kept even when none of its accounts exist. It is then empty.
                    OrderAccountGroupList[name] = group;
                }
            }
        }

        /// <summary>
        /// The broker accounts last reported, as the value names (account keys) of the "AccList" key.
        /// </summary>
        private void LoadAccList()
        {
            AccList.Clear();
            using (RegistryKey key = OpenKey("AccList"))
            {
                // Only the value names are used. Their data is ignored, and SaveAccList writes it
                // as empty.
                foreach (string accKey in key.GetValueNames())
                    AccList.Add(AccRec.FetchAccRec(accKey));
            }
        }

        public void SaveAccList()
        {
            using (RegistryKey key = OpenKey("AccList"))
            {
                // Names that are no longer in AccList are deleted first, so the key ends up
                // holding exactly the current accounts.
                foreach (string accKey in key.GetValueNames().Except(AccList.Select(a => a.AccKey)))
                    key.DeleteValue(accKey);
                foreach (AccRec acc in AccList)
                    key.SetValue(acc.AccKey, "");
            }
        }

        public void ClearAllInventory()
        {
            // The inventory is cleared in memory and the empty state is written at once to
            // Inventory\List.
            InventoryGroup.Clear();
            using (RegistryKey key = OpenKey("Inventory\\List"))
                InventoryGroup.Save(key);
        }

        public SymbolGroup.SymbolGroup GetSymbolGroup(string name)
        {
            SymbolGroup.SymbolGroup group;
            // A null name is looked up as the empty string. An unknown name gives null.
            return SymbolGroupList.TryGetValue(name ?? "", out group) ? group : null;
        }

        /// <summary>
        /// The kept position of a symbol over all accounts.
        /// </summary>
        public int OutPutSymbolQtyByName(string symbolName)
        {
            // Positions of the same symbol in all accounts are added. For example, 3 in one
            // account and -1 in another give 2, and a symbol with no inventory gives 0.
            return InventoryGroup.InventoryList.Where(i => i.SymbolCode == symbolName).Sum(i => i.RealQuantity);
        }

        /// <summary>
        /// The contract month that a switch-month mode trades today; only futures settings have
        /// switch-month modes.
        /// </summary>
        public virtual bool TryGetSwitchMonthModeYM(string mode, out string ym)
        {
            // The base module has no switch-month modes, so the answer is always false with a null
            // month. FutureSetting overrides this.
            ym = null;
            return false;
        }

        /// <summary>
        /// Takes the setting out of the time-job synchronisation.
        /// </summary>
        public void Dispose()
        {
            // Only takes the setting out of the static list. Its registry data and in-memory
            // values are kept.
            lock (_settings)
                _settings.Remove(this);
        }

        public bool ContainsBroker(string brokerKey)
        {
            // Only enabled connections count, so a disabled connection to the same broker gives
            // false.
            return BrokerConnectInformations.Any(i => i.Enable && i.BrokerKey == brokerKey);
        }
    }
}
