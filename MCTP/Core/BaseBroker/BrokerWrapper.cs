using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Core.Setting.BrokerConnect;
using EvriVo;
using Logger;

namespace Core.BaseBroker
{
    /// <summary>
    /// One broker connection of the order engine: the broker made from the connection's broker
    /// class, its connection and licence-verification state, its accounts, the settings that use it
    /// and its automatic disconnect times. The broker's reports come out as events that name this
    /// wrapper.
    /// </summary>
    public class BrokerWrapper : IDisposable
    {
        private readonly MCLogger _logger;
        private readonly SortedList<int, string> _timeJobs = new SortedList<int, string>();
        private readonly Timer _timeJobTimer;
        private string _lastTimeJob = "";

        public event Action<StateFlag, string, BrokerWrapper> OnConnectState;
        public event Action<AccRecs, string, BrokerWrapper> OnAccList;
        public event Action<OrderReplyFlag, Order, string, BrokerWrapper, int?> OnOrderReply;
        public event Action<DealReplyFlag, Order, DealReplyData, string, BrokerWrapper> OnDealReply;
        public event Action<RpInventory[], BrokerWrapper> OnQueryInventoryReply;
        public event Action<Order[], BrokerWrapper> OnQueryOrderReply;

        public BaseBroker Broker { get; }
        public BrokerConnectInformation ConnectInformation { get; set; }
        public string BrokerKey { get; }

        /// <summary>
        /// Last connection state the broker reported; Disconnected until it is connected.
        /// </summary>
        public StateFlag State { get; private set; } = StateFlag.Disconnected;
        public VerifyStateFlag VerifyState { get; set; } = VerifyStateFlag.Verifying;

        /// <summary>
        /// The settings whose connections name this broker.
        /// </summary>
        public List<PELRATOR.SettingList.Setting> Settings { get; } = new List<PELRATOR.SettingList.Setting>();

        public object Acclist_Lock { get; } = new object();

        /// <summary>
        /// Accounts the broker listed at its last log-on, or null before.
        /// </summary>
        public AccRecs Acclist { get; private set; }

        public string BrokerName => ConnectInformation.BrokerName;
        public string ConnectHost => ConnectInformation.ConnectHost;
        public string ConnectID => ConnectInformation.ConnectID;
        public int OrderCount => Broker.OrderCount;

        /// <summary>
        /// The connection's password for the app, encrypted with the login ID.
        /// </summary>
        public string SecurePwdForApp => AESCryptography.Encrypt(Encoding.UTF8, ConnectInformation.ConnectPwd, ConnectInformation.ConnectID, out _);

        public BrokerWrapper(BrokerConnectInformation info, MCLogger logger)
        {
            _logger = logger;
            ConnectInformation = info;
            BrokerKey = info.BrokerKey;
            BrokerManager manager = BrokerManager.Manager;
            BrokerTypeInfo type = manager.FutureTypeInfos.Concat(manager.StockTypeInfos).FirstOrDefault(t => t.Type.Name == info.Broker);
            if (type == null)
                throw new Exception($"找不到券商類別: {info.Broker}");
            Broker = (BaseBroker)Activator.CreateInstance(type.Type);
            Broker.Init(info.BrokerName);
            Broker.OnConnectionState += Broker_OnConnectionState;
            Broker.OnCanTradeAccList += Broker_OnCanTradeAccList;
            Broker.OnOrderReply += (flag, order, message, quantity) => OnOrderReply?.Invoke(flag, order, message, this, quantity);
            Broker.OnDealReply += (flag, order, deal, message) => OnDealReply?.Invoke(flag, order, deal, message, this);
            Broker.OnQueryInventoryReply += inventories => OnQueryInventoryReply?.Invoke(inventories, this);
            Broker.OnQueryOrderReply += orders => OnQueryOrderReply?.Invoke(orders, this);
            MergeTimeJobs(info.TimeJobs);
            _timeJobTimer = new Timer(TimeJob_Tick, null, 1000, 1000);
        }

        /// <summary>
        /// Connects the broker with the connection's parameters, once the licence verification has
        /// passed (verified).
        /// </summary>
        public void Connect(bool verified)
        {
            if (!verified)
                return;
            _logger?.Info($"[{BrokerKey}] 連線: Host={ConnectHost}, ID={ConnectID}");
            if (!Broker.Connect(ConnectInformation))
                Broker_OnConnectionState(StateFlag.Error, "連線參數錯誤");
        }

        public void Disconnect()
        {
            _logger?.Info($"[{BrokerKey}] 斷線");
            Broker.Disconnect();
        }

        public void CancelAllOrder()
        {
            Broker.CancelAllOrder();
        }

        public void QueryInventory()
        {
            Broker.QueryInventory();
        }

        public void QueryOrder(AccRec acc)
        {
            Broker.QueryOrder(acc);
        }

        /// <summary>
        /// Takes in the disconnect times of another setting's connection to the same broker: by
        /// trading session, the later list wins.
        /// </summary>
        public void MergeTimeJobs(SortedList<int, string> timeJobs)
        {
            lock (_timeJobs)
            {
                foreach (var job in timeJobs)
                    _timeJobs[job.Key] = job.Value;
            }
        }

        /// <summary>
        /// Disconnects a connected broker once in the minute ("HH:mm") of a disconnect time.
        /// </summary>
        private void TimeJob_Tick(object state)
        {
            string now = DateTime.Now.ToString("HH:mm");
            bool due;
            lock (_timeJobs)
                due = now != _lastTimeJob && _timeJobs.Values.Contains(now);
            if (!due || !Broker.IsConnected)
                return;
            _lastTimeJob = now;
            _logger?.Info($"[{BrokerKey}] 自動斷線時間到: {now}");
            Disconnect();
        }

        private void Broker_OnConnectionState(StateFlag flag, string message)
        {
            State = flag;
            OnConnectState?.Invoke(flag, message, this);
        }

        private void Broker_OnCanTradeAccList(AccRecs accRecs, string message)
        {
            lock (Acclist_Lock)
                Acclist = accRecs;
            OnAccList?.Invoke(accRecs, message, this);
        }

        public void Dispose()
        {
            _timeJobTimer.Dispose();
            if (Broker.IsConnected)
                Broker.Disconnect();
        }
    }
}
