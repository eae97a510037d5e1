using DiffSnapshotLib;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Strategy
{
    /// <summary>
    /// A strategy item's data as the app receives it (StrategyList), keyed by its strategy symbol.
    /// </summary>
    public class StrategyItem_DataObject : IDiffSnapshotable<string>
    {
        [JsonProperty("s_symb")]
        public string StrategySymbol { get; set; } = "";

        [JsonProperty("symb")]
        public string MasterSymbolName { get; set; } = "";

        [JsonProperty("strategy")]
        public string StrategyName { get; set; } = "";

        [JsonProperty("rule")]
        public string ActionRuleName { get; set; } = "";

        [JsonProperty("acct")]
        public string AccountInfo { get; set; } = "";

        [JsonProperty("group")]
        public string OrderGroup { get; set; } = "";

        [JsonProperty("pos")]
        public int MarketPosition { get; set; }

        /// <summary>
        /// StrategyState as its integer value.
        /// </summary>
        [JsonProperty("state")]
        public int State { get; set; }

        [JsonProperty("state_msg")]
        public string StateDisplay { get; set; } = "";

        [JsonProperty("enable")]
        public bool ManualEnable { get; set; }

        [JsonProperty("incomplete")]
        public int IncompleteCount { get; set; }

        [JsonProperty("ver")]
        public string SignalVersion { get; set; } = "";

        /// <summary>
        /// Every value of the strategy's last signals.
        /// </summary>
        [JsonProperty("values")]
        public SortedDictionary<string, string> Values { get; set; } = new SortedDictionary<string, string>();

        [JsonIgnore]
        public string idx => StrategySymbol;

        /// <summary>
        /// Same data when both serialize alike (the values are compared by content).
        /// </summary>
        public bool IsDataSame(IDiffSnapshotable<string> other)
        {
            return other is StrategyItem_DataObject data &&
                JsonConvert.SerializeObject(data) == JsonConvert.SerializeObject(this);
        }
    }
}
