using System.Collections.Generic;
using System.Linq;
using Core.BaseBroker;
using Core.BusinessLogic.Concession;
using Core.Setting;
using Core.Setting.BrokerConnect;
using Core.Setting.OrderAccount;

namespace Core.PELRATOR.SettingList
{
    /// <summary>
    /// One trading module's settings as the order engine sees them.
    /// </summary>
    public class Setting
    {
        public delegate void AccountGroup(string settingName, Dictionary<string, OrderAccountGroup> list);
        public delegate void BrokerConnectTest(Setting setting, BrokerConnectInformation info);
        public delegate void DisconnectBroker(string[] brokers, bool checkOrder);

        public event AccountGroup OnAccountGroup;
        public event BrokerConnectTest OnBrokerConnectTest;
        public event DisconnectBroker OnDisconnectBroker;

        private readonly Dictionary<string, BrokerWrapper> _brokers = new Dictionary<string, BrokerWrapper>();

        public ETradeModule Module { get; private set; }

        public BaseSetting Base { get; private set; }

        public CommonSetting Common => Base.Common;

        public List<BrokerConnectInformation> BrokerConnectInformations => Base.BrokerConnectInformations;

        /// <summary>
        /// Latest data-feed connection state text, as the order engine reports it.
        /// </summary>
        public string DataFeedConnectState { get; private set; } = "";

        /// <summary>
        /// Prices of allowance (讓價) orders of this module.
        /// </summary>
        public ConcessionCalculator ConcessionCalculator { get; }

        public Setting(ETradeModule module, MCKind kind, string caption, string regPath, string defaultLogPath)
        {
            Module = module;
            Base = module == ETradeModule.Stock
                ? new BaseSetting(SettingType.Stock, kind, caption, regPath, defaultLogPath)
                : new FutureSetting(kind, caption, regPath, defaultLogPath);
            ConcessionCalculator = new ConcessionCalculator(module == ETradeModule.Stock ? ConcessionLogicsType.Stock : ConcessionLogicsType.Future);
        }

        /// <summary>
        /// Takes a broker connection into this setting: its accounts can be ordered through and its
        /// fills and inventory replies reach this setting's inventory.
        /// </summary>
        public void AddBrokerConnectState(string brokerKey, BrokerWrapper broker)
        {
            lock (_brokers)
                _brokers[brokerKey] = broker;
            if (!broker.Settings.Contains(this))
                broker.Settings.Add(this);
        }

        /// <summary>
        /// The broker of a connection of this setting that lists the account, or null.
        /// </summary>
        public BaseBroker.BaseBroker GetBroker(AccRec acc)
        {
            lock (_brokers)
            {
                foreach (BrokerWrapper bw in _brokers.Values)
                {
                    lock (bw.Acclist_Lock)
                    {
                        if (bw.Acclist != null && bw.Acclist.Contains(acc))
                            return bw.Broker;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves this module's position by a fill of a broker order.
        /// </summary>
        public void UpdateInventory(DealReplyFlag flag, Order order, DealReplyData deal, string message, BrokerWrapper broker)
        {
            if (flag != DealReplyFlag.Rejected && IsOfModule(order.Symbol))
                Base.InventoryGroup.ApplyDeal(order, deal);
        }

        /// <summary>
        /// Replaces this module's positions of the reported accounts with a broker's inventory reply.
        /// </summary>
        public void LoadInventory(RpInventory[] inventories, BrokerWrapper broker)
        {
            Base.InventoryGroup.Refresh(inventories.Where(i => IsOfModule(i.Symbol)).ToArray());
        }

        /// <summary>
        /// Taiwan stock symbols belong to the stock module, all others to the futures module.
        /// </summary>
        private bool IsOfModule(Symbol symbol)
        {
            return (Symbol.IsTWStock(symbol.SymbolID) ? ETradeModule.Stock : ETradeModule.Future) == Module;
        }

        /// <summary>
        /// A named order account, or a broker account of this setting by its account key; the
        /// property window hands the latter over as "branch-account-subaccount" with empty parts
        /// kept (TraderAdditionalParams.AcInfo), which the key leaves out.
        /// </summary>
        public OrderAccountInfo GetOrderAccount(string name)
        {
            OrderAccountInfo info;
            if (Base.OrderAccountList.TryGetValue(name ?? "", out info))
                return info;
            string[] parts = (name ?? "").Split('-');
            string accKey = AccRec.GenerateAccKey(parts[0], parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "");
            return Base.AccList.Any(a => a.AccKey == accKey) ? new OrderAccountInfo { Key = accKey } : null;
        }

        public OrderAccountGroup GetOrderAccountGroup(string name)
        {
            OrderAccountGroup group;
            return Base.OrderAccountGroupList.TryGetValue(name ?? "", out group) ? group : null;
        }

        public void SetDataFeedConnectState(string state)
        {
            DataFeedConnectState = state;
        }
    }
}
