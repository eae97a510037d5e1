/*
 * Drives the strategy management window: strategies with their shelves state, master symbol
 * positions, incomplete strategy orders, action rules and the shelves log. It shares the strategy
 * and rule dictionaries with its owner and mirrors them in observable collections that the view's
 * grids bind to. The registry path is set by InitializeRegistry, which loads rules, kept
 * strategies and the day's log. Strategy saves before that call are skipped. A one-second timer,
 * and every load, refresh each master symbol's position, asking the order engine through
 * OnNeedUpdateMasterSymbolStrategyData for the figures only it knows. Changes to incomplete orders
 * recount the open orders per strategy and per master symbol.
 */
using Microsoft.Win32;
using PriteLio;
using RegistryKeyRepository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Core.Strategy
{
    /// <summary>
    /// 上下架管理介面: the strategies and their shelves state, the master symbols' positions, the
    /// incomplete strategy orders, the action rules and the shelves log. Closing only hides it.
    /// The WPF window is held as an object, so the order engine that holds this loads where WPF
    /// can't (Mono).
    /// </summary>
    public class StrategyWindow
    {
        public delegate void MasterSymbolStrategyDataEventHandler(ref MasterSymbolStrategyViewItem item);
        public delegate void StrategyItemEventHandler(ref StrategyItem item);

        public event MasterSymbolStrategyDataEventHandler OnNeedUpdateMasterSymbolStrategyData;
        public event Action<string> OnStrategyWindowLog;
        public event Action<string> OnStrategyWindowErrorLog;
        public event StrategyItemEventHandler OnRegistStrategyItemEvents;

        /// <summary>
        /// Owned by the caller and shared with it. This class fills it on load and keys it by
        /// strategy symbol.
        /// </summary>
        private readonly ThreadSafeDictionary<string, StrategyItem> _strategyItems;
        /// <summary>
        /// Owned by the caller and shared with it. Its Lock is held whenever LoadRules replaces the
        /// content.
        /// </summary>
        private readonly ThreadSafeDictionary<string, RulePair> _actionRules;
        private readonly ObservableCollection<StrategyItem> _itemViews = new ObservableCollection<StrategyItem>();
        private readonly ObservableCollection<MasterSymbolStrategyViewItem> _masterSymbolViews = new ObservableCollection<MasterSymbolStrategyViewItem>();
        private readonly ObservableCollection<IncompleteOrderViewItem> _incompleteOrders = new ObservableCollection<IncompleteOrderViewItem>();
        private readonly ObservableCollection<RulePair> _ruleViews = new ObservableCollection<RulePair>();
        private readonly ObservableCollection<string> _shelvesLogs = new ObservableCollection<string>();
        /// <summary>
        /// Guards only _masterSymbolViews, which other threads read through
        /// MasterSymbolStrategyViewItems.
        /// </summary>
        private readonly object _masterSymbolViewsLock = new object();
        private readonly DispatcherTimer _refreshTimer;
        /// <summary>
        /// Stays empty until InitializeRegistry, and SaveItem writes nothing while it is empty.
        /// </summary>
        private string _regPath = "";
        private readonly object _view;

        private StrategyWindowView View => (StrategyWindowView)_view;

        public StrategyWindow(ThreadSafeDictionary<string, StrategyItem> strategyItems, ThreadSafeDictionary<string, RulePair> actionRules)
        {
            _view = new StrategyWindowView();
            _strategyItems = strategyItems;
            _actionRules = actionRules;
            View.StrategyGrid.ItemsSource = _itemViews;
            View.MasterSymbolGrid.ItemsSource = _masterSymbolViews;
            View.IncompleteOrderGrid.ItemsSource = _incompleteOrders;
            View.RuleGrid.ItemsSource = _ruleViews;
            View.ShelvesLogList.ItemsSource = _shelvesLogs;
            View.ClosePELRATORClick += ClosePELRATORCheckBox_Click;
            View.SaveRulesClick += SaveRulesButton_Click;

            // A DispatcherTimer ticks on the dispatcher of the thread that built this object, so
            // the refresh runs on the view's thread.
            _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _refreshTimer.Tick += (s, e) => UpdateStrategyItemViewModels();
            _refreshTimer.Start();
        }

        /// <summary>
        /// 權限失效時是否中斷下單機連線
        /// </summary>
        public bool ClosePELRATORWhenPermissionError => View.ClosePELRATORCheckBox.IsChecked == true;

        public Visibility Visibility
        {
            get { return View.Visibility; }
            set { View.Visibility = value; }
        }

        public WindowState WindowState
        {
            get { return View.WindowState; }
            set { View.WindowState = value; }
        }

        public bool Topmost
        {
            get { return View.Topmost; }
            set { View.Topmost = value; }
        }

        /// <summary>
        /// Master symbols shown, read by other threads (the app's StrategyMain).
        /// </summary>
        public MasterSymbolStrategyViewItem[] MasterSymbolStrategyViewItems
        {
            get
            {
                // The array is a snapshot taken under the lock, so callers can walk it while views
                // are being added.
                lock (_masterSymbolViewsLock)
                {
                    return _masterSymbolViews.ToArray();
                }
            }
        }

        private string StrategyRegPath => _regPath + "\\Strategy";
        private string RulesRegPath => StrategyRegPath + "\\ActionRules";
        private string ItemsRegPath => StrategyRegPath + "\\Items";

        /// <summary>
        /// Reads the window's option, the action rules and the kept strategies, with the shelves
        /// log of the day.
        /// </summary>
        public void InitializeRegistry(string regPath)
        {
            // A null path becomes empty, which also keeps later strategy saves switched off.
            _regPath = regPath ?? "";
            try
            {
                // Stored as bool.ToString text. When the value is absent the default "False"
                // leaves the box unchecked.
                View.ClosePELRATORCheckBox.IsChecked = RegistryHelper.GetValue(StrategyRegPath, "ClosePELRATORWhenPermissionError", "False") == "True";

                // Rules are loaded before any strategy, so UpdateStateByActionRule below judges by
                // the current rules.
                LoadRules(RulePair.Load(RulesRegPath));

                // OpenSubKey gives null when the key is missing. No strategies are then loaded,
                // and nothing is created.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ItemsRegPath))
                {
                    foreach (string symbol in key?.GetValueNames() ?? new string[0])
                    {
                        var values = new Dictionary<string, string>();
                        foreach (string part in (key.GetValue(symbol)?.ToString() ?? "").Split('&'))
                        {
                            // Only the first '=' splits, so in "a=b=c" the value is "b=c". Parts
                            // without '=' are ignored.
                            string[] pair = part.Split(new[] { '=' }, 2);
                            if (pair.Length == 2)
                                values[pair[0]] = pair[1];
                        }
                        var item = new StrategyItem();
                        item.SetValue(values);
                        // A stored entry whose parsed symbol differs from its value name is
                        // skipped and is not put into the shared dictionary.
                        if (item.StrategySymbol != symbol)
                            continue;
                        _strategyItems[symbol] = item;
                        // The owner can attach its handlers to the item before it is listed and
                        // judged.
                        OnRegistStrategyItemEvents?.Invoke(ref item);
                        // This also writes the item back through SaveItem, in its current
                        // ToValueString form.
                        AddMasterSymbolStrategyViewItems(item);
                        item.UpdateStateByActionRule(false);
                    }
                }

                // Each entry goes to the top, so the list shows them in reverse of the order
                // returned, as InsertShelvesLog also puts each new line on top.
                foreach (ShelvesLogItem log in ShelvesLogStorageFile.LoadShelvesLogToList())
                    _shelvesLogs.Insert(0, log.ToString());

                UpdateStrategyItemViewModels();
                OnStrategyWindowLog?.Invoke($"策略管理載入: 規則{_ruleViews.Count}個, 策略{_itemViews.Count}個");
            }
            catch (Exception ex)
            {
                // Any error ends the loading. Rules and strategies loaded before it stay in
                // effect, and the error is only reported.
                OnStrategyWindowErrorLog?.Invoke("策略管理載入設定發生錯誤:" + ex.Message);
            }
        }

        private void LoadRules(IEnumerable<RulePair> rules)
        {
            // The view list is cleared and refilled with every rule. With a repeated name the
            // dictionary keeps the last one while the view lists both.
            _ruleViews.Clear();
            // Held while the shared dictionary is emptied and refilled, so users of that lock
            // never see a partial rule set.
            lock (_actionRules.Lock)
            {
                foreach (string name in _actionRules.Keys)
                    _actionRules.Remove(name);
                foreach (RulePair rule in rules)
                {
                    _actionRules[rule.Name] = rule;
                    _ruleViews.Add(rule);
                }
            }
        }

        /// <summary>
        /// Lists the strategy and, when its master symbol is new, the master symbol.
        /// </summary>
        public void AddMasterSymbolStrategyViewItems(StrategyItem item)
        {
            // A strategy already listed is neither added nor subscribed again, so its
            // PropertyChanged handler runs once per change.
            if (!_itemViews.Contains(item))
            {
                _itemViews.Add(item);
                item.PropertyChanged += StrategyItem_PropertyChanged;
                SaveItem(item);
            }
            lock (_masterSymbolViewsLock)
            {
                // One view per master symbol name. Later strategies on the same symbol reuse it.
                if (!_masterSymbolViews.Any(v => v.MasterSymbolName == item.MasterSymbolName))
                    _masterSymbolViews.Add(new MasterSymbolStrategyViewItem(item.MasterSymbolName));
            }
        }

        /// <summary>
        /// A signal or a state change (all properties changed) is kept.
        /// </summary>
        private void StrategyItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // By the INotifyPropertyChanged convention a null or empty name means all properties
            // changed. Single-property changes, such as IncompleteCount, are not saved.
            if (string.IsNullOrEmpty(e.PropertyName))
                SaveItem((StrategyItem)sender);
        }

        private void SaveItem(StrategyItem item)
        {
            try
            {
                // Skipped until a registry path is known. Errors are reported, not thrown, so a
                // failing save does not stop the caller.
                if (_regPath != "")
                    RegistryHelper.SetValue(ItemsRegPath, item.StrategySymbol, item.ToValueString());
            }
            catch (Exception ex)
            {
                OnStrategyWindowErrorLog?.Invoke($"策略[{item.StrategySymbol}]儲存發生錯誤:" + ex.Message);
            }
        }

        /// <summary>
        /// Refreshes each master symbol: the on-shelves position of its strategies, and the true
        /// position and order counts that the order engine fills in.
        /// </summary>
        public void UpdateStrategyItemViewModels()
        {
            foreach (MasterSymbolStrategyViewItem view in MasterSymbolStrategyViewItems)
            {
                // Only on-shelves strategies count. For one master symbol with on-shelves
                // positions 1 and -2 and an off-shelves 3, the result is -1.
                view.StrategyPosition = _itemViews
                    .Where(i => i.MasterSymbolName == view.MasterSymbolName && i.IsOnShelves)
                    .Sum(i => i.MarketPosition);
                // The view is copied to a local because a foreach variable cannot be passed by
                // ref.
                MasterSymbolStrategyViewItem target = view;
                try
                {
                    // Each master symbol is handled on its own. A handler error for one is
                    // reported and the loop goes on to the next.
                    OnNeedUpdateMasterSymbolStrategyData?.Invoke(ref target);
                }
                catch (Exception ex)
                {
                    OnStrategyWindowErrorLog?.Invoke($"主圖商品[{view.MasterSymbolName}]更新發生錯誤:" + ex.Message);
                }
            }
        }

        public void AddIncompleteOrderViewItem(IncompleteOrderViewItem[] items)
        {
            // Items are appended without a duplicate check. Callers pass only new order ids.
            foreach (IncompleteOrderViewItem item in items)
                _incompleteOrders.Add(item);
            RefreshIncompleteCounts();
        }

        public void ModIncompleteOrderViewItem(IncompleteOrderViewItem[] items)
        {
            foreach (IncompleteOrderViewItem item in items)
            {
                // Every row with the same id is replaced. An id that is not listed is ignored, not
                // added.
                for (int i = 0; i < _incompleteOrders.Count; i++)
                {
                    if (_incompleteOrders[i].OrderID == item.OrderID)
                        _incompleteOrders[i] = item;
                }
            }
            RefreshIncompleteCounts();
        }

        public void DeleteIncompleteOrderViewItem(int[] orderIDs)
        {
            // The matches are copied to an array first, because removing from the collection while
            // enumerating it would throw.
            foreach (IncompleteOrderViewItem item in _incompleteOrders.Where(o => orderIDs.Contains(o.OrderID)).ToArray())
                _incompleteOrders.Remove(item);
            RefreshIncompleteCounts();
        }

        private void RefreshIncompleteCounts()
        {
            // After any change to the orders, every strategy and every master symbol is recounted,
            // not only those touched.
            foreach (StrategyItem item in _itemViews)
                RefreshStrategyItemIncompleteCount(item.StrategySymbol);
            foreach (MasterSymbolStrategyViewItem view in MasterSymbolStrategyViewItems)
                RefreshMasterSymbolIncompleteCount(view.MasterSymbolName);
        }

        /// <summary>
        /// 計算策略的未完成委託數
        /// </summary>
        public void RefreshStrategyItemIncompleteCount(string strategySymbol)
        {
            foreach (StrategyItem item in _itemViews.Where(i => i.StrategySymbol == strategySymbol))
                item.IncompleteCount = _incompleteOrders.Count(o => o.StrategySymbol == strategySymbol);
        }

        /// <summary>
        /// 計算主圖商品的未完成委託數
        /// </summary>
        public void RefreshMasterSymbolIncompleteCount(string masterSymbolName)
        {
            foreach (MasterSymbolStrategyViewItem view in MasterSymbolStrategyViewItems.Where(v => v.MasterSymbolName == masterSymbolName))
                view.IncompleteCount = _incompleteOrders.Count(o => o.MasterSymbolName == masterSymbolName);
        }

        /// <summary>
        /// Shows the change, newest first, and keeps it in the day's log file.
        /// </summary>
        public void InsertShelvesLog(ShelvesLogItem log)
        {
            // The line is shown first, so it stays visible even if writing the file fails.
            _shelvesLogs.Insert(0, log.ToString());
            try
            {
                ShelvesLogStorageFile.Append(log);
            }
            catch (Exception ex)
            {
                OnStrategyWindowErrorLog?.Invoke("上下架紀錄寫檔發生錯誤:" + ex.Message);
            }
        }

        public void UpdateVersionString(string version)
        {
            View.VersionText.Text = version;
        }

        /// <summary>
        /// Hides the window (it is kept for the next open).
        /// </summary>
        public void CallWindowClose()
        {
            // The window is only hidden. It keeps its state and data for the next Visibility
            // change.
            View.Hide();
        }

        private void ClosePELRATORCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Saved at each click as "True" or "False", the form InitializeRegistry compares
            // against.
            RegistryHelper.SetValue(StrategyRegPath, "ClosePELRATORWhenPermissionError", ClosePELRATORWhenPermissionError.ToString());
        }

        /// <summary>
        /// Keeps the rules as edited, puts them in force and judges every strategy by them again.
        /// </summary>
        private void SaveRulesButton_Click(object sender, RoutedEventArgs e)
        {
            // The pending grid edit is committed before the rules are read, so the last typed
            // value is included.
            View.RuleGrid.CommitEdit();
            View.RuleGrid.CommitEdit();
            // Rows with a blank name are dropped. They are neither saved nor kept in the grid
            // after LoadRules.
            List<RulePair> rules = _ruleViews.Where(r => !string.IsNullOrWhiteSpace(r.Name)).ToList();
            try
            {
                // When saving fails, the method returns before LoadRules, so the rules in force
                // and the grid are left as they were.
                RulePair.Save(RulesRegPath, rules);
            }
            catch (Exception ex)
            {
                OnStrategyWindowErrorLog?.Invoke("動作規則儲存發生錯誤:" + ex.Message);
                return;
            }
            // Replaces the shared rules and the grid with the saved list, so the grid shows
            // exactly what was kept.
            LoadRules(rules);
            OnStrategyWindowLog?.Invoke($"動作規則更新: {string.Join(", ", rules.Select(r => r.Name))}");
            // Every listed strategy is judged again under the new rules, with the same false
            // argument as at load time.
            foreach (StrategyItem item in _itemViews)
                item.UpdateStateByActionRule(false);
        }
    }
}
