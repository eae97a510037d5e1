using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Core;
using Core.BaseBroker;
using Core.MCOrderInterface;
using Core.PELRATOR;
using Core.PELRATOR.SettingList;
using Core.Setting.BrokerConnect;
using Microsoft.Win32;
using SettingTests;
using Tests.Broker;
using Tests.Host;

namespace Tests.Engine
{
    /// <summary>
    /// The order engine as the host creates it (TallaLio brand: FentaVio registered with the broker
    /// manager, futures module on), with one FentaVio connection for the test certificate's user in
    /// its own HKCU key and its logs in a temp folder. Records what the engine reports.
    /// </summary>
    public sealed class EngineSession : IDisposable
    {
        public const string ACCOUNT = "F001-" + TestCertificate.USER;

        private readonly TestRegistryKey _reg = new TestRegistryKey();
        private readonly string _logPath = Path.Combine(Path.GetTempPath(), "mctp-engine-" + Guid.NewGuid().ToString("N"));

        public PELRATOR Engine { get; private set; }
        public string RegistryPath => _reg.Path;
        public BlockingCollection<Tuple<StateFlag, string>> States { get; } = new BlockingCollection<Tuple<StateFlag, string>>();
        public BlockingCollection<Tuple<string, string[], string>> AccountLists { get; } = new BlockingCollection<Tuple<string, string[], string>>();
        public BlockingCollection<Tuple<MasterOrderState, int, string, double, string>> OrderReplies { get; } = new BlockingCollection<Tuple<MasterOrderState, int, string, double, string>>();
        public BlockingCollection<Tuple<MasterOrder, DealReplyData>> Deals { get; } = new BlockingCollection<Tuple<MasterOrder, DealReplyData>>();
        public BlockingCollection<Tuple<RpInventory[], BrokerWrapper>> Inventories { get; } = new BlockingCollection<Tuple<RpInventory[], BrokerWrapper>>();
        public BlockingCollection<Tuple<Order[], BrokerWrapper>> OrderLists { get; } = new BlockingCollection<Tuple<Order[], BrokerWrapper>>();

        /// <param name="orderGroup">The Default order group's text (symbol settings, then the default setting).</param>
        public EngineSession(string orderGroup = "Default#Y#MasterSymbol=主圖代號,SymbolMod=主圖代號|")
        {
            BrokerManager.Manager.RegisterFutureBroker(typeof(FentaVio.FentaVio));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_reg.Path))
                key.SetValue(nameof(ETradeModule.Future), "1");
            using (var list = new SettingList())
            {
                var setting = list.CreateSetting(ETradeModule.Future, MCKind.Tallalio, "", _reg.Path, "").Base;
                setting.BrokerConnectInformations.Add(new BrokerConnectInformation
                {
                    Enable = true, Broker = nameof(FentaVio.FentaVio), BrokerName = "FentaVio",
                    Host = "sor.example:7000", ID = TestCertificate.USER, Password = "pw"
                });
                setting.OrderGroupList["Default"].FromString(orderGroup);
                setting.SaveRegistry();
            }
            Create();
        }

        private void Create()
        {
            Engine = new PELRATOR(MCKind.Tallalio, new[] { ETradeModule.Future }, _reg.Path, "key", "ark", _logPath);
            Engine.OnBrokerState += (flag, msg) => States.Add(Tuple.Create(flag, msg));
            Engine.OnAccountList += (broker, accs, msg) => AccountLists.Add(Tuple.Create(broker, accs, msg));
            Engine.OnOrderReply += (state, id, no, price, trigger, msg) => OrderReplies.Add(Tuple.Create(state, id, no, price, msg));
            Engine.OnDealReply += (master, no, deal, msg) => Deals.Add(Tuple.Create(master, deal));
            Engine.OnQueryInventoryReply += (inventories, broker) => Inventories.Add(Tuple.Create(inventories, broker));
            Engine.OnQueryOrderReply += (orders, broker) => OrderLists.Add(Tuple.Create(orders, broker));
        }

        /// <summary>
        /// Closes the engine and creates it again on the same settings, as at the next start.
        /// </summary>
        public void Restart()
        {
            Engine.Dispose();
            Create();
        }

        /// <summary>
        /// Starts the engine; the licence server refuses its verification, and then answers it the
        /// way it does for an ID with permission (code 5): the engine connects the waiting broker.
        /// </summary>
        public void StartBehindVerification()
        {
            Engine.Start();
            // The refusal, and the broker's line that it closed: both are told before the answer.
            HostSession.Wait(() => States.Any(s => s.Item1 == StateFlag.Error) && States.Any(s => s.Item1 == StateFlag.LogonDisconnected));
            typeof(PELRATOR).GetMethod("VerifyApi_OnLogonState", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Engine, new object[] { "", "", new FentaVio.FentaVio().ArkOrdID, 5, "" });
            HostSession.Wait(States, s => s.Item1 == StateFlag.Connected);
        }

        /// <summary>
        /// Places an order as the host does, with a new order id.
        /// </summary>
        /// <param name="isAutoOrder">false: placed by hand (the host's trader -2), a market order stays ROD.</param>
        public int Place(string symbol, OrderPType ptype, BuySell action, double price, double trigger, int quantity, bool placed = true, bool isAutoOrder = true)
        {
            int id = Engine.GetMCOrderID();
            bool result = Engine.PlaceOrder(id, ACCOUNT, "TAIFEX", symbol, "Default", ptype, TimeInForce.ROD, action, OrderEType.New, price, trigger, quantity, isAutoOrder, true, 0, isAutoOrder ? 1 : -2, "");
            if (result != placed)
                throw new Exception("PlaceOrder returned " + result);
            return id;
        }

        public void Dispose()
        {
            Engine.Dispose();
            _reg.Dispose();
            HostSession.DeleteFolder(_logPath);
        }
    }
}
