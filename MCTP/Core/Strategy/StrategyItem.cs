using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Core.Strategy
{
    /// <summary>
    /// 上下架狀態
    /// </summary>
    public enum StrategyState
    {
        [Description("未判斷")]
        None,
        [Description("上架")]
        OnShelves,
        [Description("下架")]
        OffShelves,
        [Description("手動下架")]
        ManualOff,
    }

    /// <summary>
    /// One strategy of one master symbol, as its signals report it, and whether it is on the
    /// shelves (its orders go to the broker) or off (its orders are only simulated). The state
    /// follows the item's action rule (RulePair) and the manual switch.
    /// </summary>
    public class StrategyItem : INotifyPropertyChanged
    {
        public delegate void ShevlesPositionFixEventHandler(StrategyItem sender);
        public delegate void StrategyStateChangedEventHandler(DateTime time, string strategySymbol, string msg);
        public delegate RulePair GetRulePairEventHandler(string rulePairName);

        /// <summary>下架時平倉</summary>
        public event ShevlesPositionFixEventHandler OffShevlesClosePosition;
        /// <summary>上架時補倉</summary>
        public event ShevlesPositionFixEventHandler OnShevlesCoverPosition;
        /// <summary>下架時取消在途委託</summary>
        public event ShevlesPositionFixEventHandler ShevlesOrderCancelFix;
        public event StrategyStateChangedEventHandler OnStrategyStateChanged;
        public event Action<string> OnErrLog;
        public event GetRulePairEventHandler GetRulePairEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly object _stateLock = new object();
        private bool _manualEnable = true;
        private int _incompleteCount;

        /// <summary>
        /// Every value of the last signals, by key; the rules read their fields here.
        /// </summary>
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public string MasterSymbolName { get; private set; } = "";
        public string StrategyName { get; private set; } = "";
        public string ActionRuleName { get; private set; } = "";
        public string AccountInfo { get; private set; } = "";
        public string OrderGroup { get; private set; } = "";
        public string SignalVersion { get; private set; } = "";
        public int MarketPosition { get; private set; }
        public DateTime LastSignalTime { get; private set; }

        public string StrategySymbol => MasterSymbolName + "_" + StrategyName;

        public StrategyState StrategyState { get; private set; } = StrategyState.None;
        public bool IsOnShelves => StrategyState == StrategyState.OnShelves;
        public string StrategyStateDisplay => GetDescription(StrategyState);

        /// <summary>
        /// 未完成委託數 (set by the strategy window from its incomplete orders)
        /// </summary>
        public int IncompleteCount
        {
            get => _incompleteCount;
            set
            {
                if (_incompleteCount == value)
                    return;
                _incompleteCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IncompleteCount)));
            }
        }

        /// <summary>
        /// Off takes the strategy off the shelves whatever its rule says; the state follows at once.
        /// </summary>
        public bool ManualEnable
        {
            get => _manualEnable;
            set
            {
                if (_manualEnable == value)
                    return;
                _manualEnable = value;
                UpdateStateByActionRule(true);
            }
        }

        /// <summary>
        /// Takes the values of a signal; keys named like a property set it.
        /// </summary>
        public void SetValue(Dictionary<string, string> values)
        {
            try
            {
                foreach (KeyValuePair<string, string> pair in values)
                {
                    Values[pair.Key] = pair.Value;
                    switch (pair.Key)
                    {
                        case nameof(MasterSymbolName): MasterSymbolName = pair.Value; break;
                        case nameof(StrategyName): StrategyName = pair.Value; break;
                        case nameof(ActionRuleName): ActionRuleName = pair.Value; break;
                        case nameof(AccountInfo): AccountInfo = pair.Value; break;
                        case nameof(OrderGroup): OrderGroup = pair.Value; break;
                        case nameof(SignalVersion): SignalVersion = pair.Value; break;
                        case nameof(MarketPosition): MarketPosition = int.Parse(pair.Value, CultureInfo.InvariantCulture); break;
                        case nameof(ManualEnable): _manualEnable = bool.Parse(pair.Value); break;
                    }
                }
                LastSignalTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                OnErrLog?.Invoke($"策略[{StrategySymbol}]訊號資料異常:{ex.Message}");
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Sets the state from the manual switch and the action rule: off by hand is ManualOff;
        /// with no rule the strategy is on; a strategy off by rule goes on when the on-rule holds,
        /// any other goes (or stays) off when the off-rule holds and is on otherwise. Going on covers the position, going off
        /// cancels the strategy's working orders and closes its position; the first state an item
        /// takes moves nothing. isManual only names the cause in the state log.
        /// </summary>
        public void UpdateStateByActionRule(bool isManual)
        {
            StrategyState before, after;
            string ruleName = ActionRuleName;
            RulePair rule = null;
            try
            {
                rule = GetRulePairEvent?.Invoke(ruleName);
                lock (_stateLock)
                {
                    before = StrategyState;
                    if (!_manualEnable)
                        after = StrategyState.ManualOff;
                    else if (rule == null)
                        after = StrategyState.OnShelves;
                    else if (before == StrategyState.OffShelves)
                        after = rule.IsOnShelvesMet(Values) ? StrategyState.OnShelves : StrategyState.OffShelves;
                    else
                        after = rule.IsOffShelvesMet(Values) ? StrategyState.OffShelves : StrategyState.OnShelves;
                    StrategyState = after;
                }
            }
            catch (Exception ex)
            {
                OnErrLog?.Invoke($"策略[{StrategySymbol}]規則[{ruleName}]判斷異常:{ex.Message}");
                return;
            }
            if (before == after)
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            string cause = isManual ? "手動" : (rule == null ? "無規則" : "規則[" + ruleName + "]");
            OnStrategyStateChanged?.Invoke(DateTime.Now, StrategySymbol, $"{GetDescription(before)}→{GetDescription(after)}({cause})");

            if (before == StrategyState.None)
                return;
            if (after == StrategyState.OnShelves)
            {
                OnShevlesCoverPosition?.Invoke(this);
            }
            else if (before == StrategyState.OnShelves)
            {
                ShevlesOrderCancelFix?.Invoke(this);
                OffShevlesClosePosition?.Invoke(this);
            }
        }

        public StrategyItem_DataObject MakeData()
        {
            return new StrategyItem_DataObject
            {
                StrategySymbol = StrategySymbol,
                MasterSymbolName = MasterSymbolName,
                StrategyName = StrategyName,
                ActionRuleName = ActionRuleName,
                AccountInfo = AccountInfo,
                OrderGroup = OrderGroup,
                MarketPosition = MarketPosition,
                State = (int)StrategyState,
                StateDisplay = StrategyStateDisplay,
                ManualEnable = ManualEnable,
                IncompleteCount = IncompleteCount,
                SignalVersion = SignalVersion,
                Values = new SortedDictionary<string, string>(Values)
            };
        }

        /// <summary>
        /// The signal values and the manual switch as "key=value&amp;…", the form SetValue reads back.
        /// </summary>
        public string ToValueString()
        {
            return string.Join("&", Values.Where(p => p.Key != nameof(ManualEnable)).Select(p => p.Key + "=" + p.Value)
                .Concat(new[] { nameof(ManualEnable) + "=" + _manualEnable }));
        }

        private static string GetDescription(StrategyState state)
        {
            var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(StrategyState).GetField(state.ToString()), typeof(DescriptionAttribute));
            return attr?.Description ?? state.ToString();
        }
    }
}
