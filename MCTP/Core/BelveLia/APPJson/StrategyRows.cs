using System.Collections.Generic;
using Core.Strategy;
using DiffSnapshotLib;
using Newtonsoft.Json;

namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// The position a strategy holds, keyed by its strategy symbol.
    /// </summary>
    public class StrategyPosition_ForApp : IDiffSnapshotable<string>
    {
        public StrategyPosition_ForApp(StrategyItem_DataObject data)
        {
            idx = data.StrategySymbol;
            symb = data.MasterSymbolName;
            strategy = data.StrategyName;
            acct = data.AccountInfo;
            pos = data.MarketPosition;
            enable = data.ManualEnable;
        }

        public string idx { get; set; }
        public string symb { get; set; }
        public string strategy { get; set; }
        public string acct { get; set; }
        public int pos { get; set; }
        public bool enable { get; set; }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other is StrategyPosition_ForApp o && this.ArePropertiesEqual(o);
        }
    }

    /// <summary>
    /// A strategy's performance figures: the values of its last signal, keyed by its strategy
    /// symbol.
    /// </summary>
    public class StrategyKPI_ForApp : IDiffSnapshotable<string>
    {
        public StrategyKPI_ForApp(StrategyItem_DataObject data)
        {
            idx = data.StrategySymbol;
            symb = data.MasterSymbolName;
            strategy = data.StrategyName;
            values = data.Values;
        }

        public string idx { get; set; }
        public string symb { get; set; }
        public string strategy { get; set; }
        public SortedDictionary<string, string> values { get; set; }

        /// <summary>
        /// Same data when both serialize alike (the values are compared by content).
        /// </summary>
        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other is StrategyKPI_ForApp o &&
                JsonConvert.SerializeObject(o) == JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// A master symbol of the strategy window: the strategies' position (s_pos) against the
    /// accounts' (pos), and its washing and working orders; keyed by the symbol.
    /// </summary>
    public class MasterSymbolStrategy_ForAPP : IDiffSnapshotable<string>
    {
        public MasterSymbolStrategy_ForAPP(MasterSymbolStrategyViewItem item)
        {
            idx = item.MasterSymbolName;
            s_pos = item.StrategyPosition;
            pos = item.TruePosition;
            diff = item.PositionDiff;
            wash = item.WashCount;
            working = item.BrokerWorkingCount;
            working_mkt = item.BrokerWorkingMarketOrderCount;
            incomplete = item.IncompleteCount;
        }

        public string idx { get; set; }
        public int s_pos { get; set; }
        public int pos { get; set; }
        public int diff { get; set; }
        public int wash { get; set; }
        public int working { get; set; }
        public int working_mkt { get; set; }
        public int incomplete { get; set; }

        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other is MasterSymbolStrategy_ForAPP o && this.ArePropertiesEqual(o);
        }
    }
}
