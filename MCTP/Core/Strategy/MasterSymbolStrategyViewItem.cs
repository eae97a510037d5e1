using System.ComponentModel;

namespace Core.Strategy
{
    /// <summary>
    /// One master symbol in the strategy window: the position its strategies hold on the shelves
    /// against the position the accounts really hold, and its washing and working orders.
    /// </summary>
    public class MasterSymbolStrategyViewItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int _strategyPosition;
        private int _truePosition;
        private int _washCount;
        private int _brokerWorkingCount;
        private int _brokerWorkingMarketOrderCount;
        private int _incompleteCount;

        public MasterSymbolStrategyViewItem(string masterSymbolName)
        {
            MasterSymbolName = masterSymbolName;
        }

        public string MasterSymbolName { get; }

        /// <summary>
        /// Sum of the market positions of the symbol's strategies that are on the shelves.
        /// </summary>
        public int StrategyPosition { get => _strategyPosition; set => Set(ref _strategyPosition, value, nameof(StrategyPosition)); }

        /// <summary>
        /// Position the accounts hold in the symbol, over every module and order group.
        /// </summary>
        public int TruePosition { get => _truePosition; set => Set(ref _truePosition, value, nameof(TruePosition)); }

        /// <summary>
        /// Strategy position minus true position: 0 when the accounts hold what the strategies do.
        /// </summary>
        public int PositionDiff => _strategyPosition - _truePosition;

        public int WashCount { get => _washCount; set => Set(ref _washCount, value, nameof(WashCount)); }

        public int BrokerWorkingCount { get => _brokerWorkingCount; set => Set(ref _brokerWorkingCount, value, nameof(BrokerWorkingCount)); }

        public int BrokerWorkingMarketOrderCount { get => _brokerWorkingMarketOrderCount; set => Set(ref _brokerWorkingMarketOrderCount, value, nameof(BrokerWorkingMarketOrderCount)); }

        /// <summary>
        /// Incomplete strategy orders of the symbol.
        /// </summary>
        public int IncompleteCount { get => _incompleteCount; set => Set(ref _incompleteCount, value, nameof(IncompleteCount)); }

        private void Set(ref int field, int value, string name)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PositionDiff)));
        }
    }
}
