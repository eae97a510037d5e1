using System.Collections.Generic;
using System.Linq;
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

        public ETradeModule Module { get; private set; }

        public BaseSetting Base { get; private set; }

        public CommonSetting Common => Base.Common;

        public List<BrokerConnectInformation> BrokerConnectInformations => Base.BrokerConnectInformations;

        /// <summary>
        /// Latest data-feed connection state text, as the order engine reports it.
        /// </summary>
        public string DataFeedConnectState { get; private set; } = "";

        public Setting(ETradeModule module, MCKind kind, string caption, string regPath, string defaultLogPath)
        {
            Module = module;
            Base = module == ETradeModule.Stock
                ? new BaseSetting(SettingType.Stock, kind, caption, regPath, defaultLogPath)
                : new FutureSetting(kind, caption, regPath, defaultLogPath);
        }

        /// <summary>
        /// A named order account, or a broker account of this setting by its account key.
        /// </summary>
        public OrderAccountInfo GetOrderAccount(string name)
        {
            OrderAccountInfo info;
            if (Base.OrderAccountList.TryGetValue(name ?? "", out info))
                return info;
            return Base.AccList.Any(a => a.AccKey == name) ? new OrderAccountInfo { Key = name } : null;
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
