using System;
using System.Collections.Concurrent;
using System.Linq;
using Core;
using Core.BaseBroker;
using Core.PELRATOR;
using Core.PELRATOR.SettingList;
using Core.Setting.BrokerConnect;
using Core.Setting.OrderAccount;
using Core.Setting.OrderGroupList;
using SettingTests;
using Tests.Broker;
using Xunit;

namespace Tests.OrderLogic
{
    /// <summary>
    /// The order engine's broker connection over FentaVio and the SOR gateway stand-in, connected
    /// the way a passed licence verification connects it.
    /// </summary>
    [Collection(TestCertificate.USER)]
    public class BrokerWrapperTests : IClassFixture<TestCertificate>
    {
        private static BrokerWrapper ConnectedWrapper(BlockingCollection<StateFlag> states)
        {
            BrokerManager.Manager.RegisterFutureBroker(typeof(FentaVio.FentaVio));
            var info = new BrokerConnectInformation { Enable = true, Broker = nameof(FentaVio.FentaVio), BrokerName = "FentaVio", Host = "sor.example:7000", ID = TestCertificate.USER, Password = "pw" };
            var bw = new BrokerWrapper(info, null);
            bw.OnConnectState += (flag, msg, sender) => { Assert.Same(bw, sender); states.Add(flag); };
            bw.VerifyState = VerifyStateFlag.Verifyed;
            bw.Connect(true);
            BrokerProbe.Wait(states, s => s == StateFlag.Connected);
            return bw;
        }

        // Connecting follows the broker's states to Connected with its accounts listed; a
        // disconnect leaves Connected.
        [Fact]
        public void Connect_ThenDisconnect_FollowsTheBrokerState()
        {
            var states = new BlockingCollection<StateFlag>();
            using (BrokerWrapper bw = ConnectedWrapper(states))
            {
                Assert.Equal(StateFlag.Connected, bw.State);
                Assert.Equal("F001-" + TestCertificate.USER, bw.Acclist.Single().AccKey);

                bw.Disconnect();

                BrokerProbe.Wait(states, s => s != StateFlag.Connected);
                Assert.NotEqual(StateFlag.Connected, bw.State);
                Assert.False(bw.Broker.IsConnected);
            }
        }

        // The order setting splits the master order at its largest quantity and concedes the
        // allowance points on a limit order: sell 5 at 100, 3 points, at most 2 an order.
        [Fact]
        public void GenerateOrders_SplitsByTheOrderSetting()
        {
            using (var reg = new TestRegistryKey())
            using (var list = new SettingList())
            using (BrokerWrapper bw = ConnectedWrapper(new BlockingCollection<StateFlag>()))
            {
                Setting setting = list.CreateSetting(ETradeModule.Future, MCKind.Obbera, "測試", reg.Path, "");
                setting.AddBrokerConnectState(bw.BrokerKey, bw);
                var orderSetting = new OrderSetting("MasterSymbol=MXF,SymbolMod=主圖代號,Market=0,LimitOrder=2,AllowancePoint=3,AutoSpliteOrder=2");
                var account = new OrderAccountInfo { Key = "F001-" + TestCertificate.USER };
                var master = new MasterOrder
                {
                    OrderID = 101000001, TradeID = 7, OrderGroupName = "G", Exchange = "TAIFEX", MC_SymbolName = "MXFE7",
                    Setting = setting, OrderSetting = orderSetting, AccountInfos = new[] { account },
                    OrderSymbolInfos = new[] { new OrderSymbolInfo { SymbolName = "MXFE7", BS = BuySell.Sell, MultiplePrice = 1, Qty = 1, Market = MarketType.TwFuture, SymbolMod = orderSetting.SymbolMod } },
                    Action = BuySell.Sell, Ptype = OrderPType.Limit, Etype = OrderEType.New, Tif = TimeInForce.ROD,
                    Price = 100, Quantity = 5, OrigOrderQty = 5, DoAllowance = true
                };

                Assert.True(master.GenerateOrders(out string err), err);

                Assert.Equal(new[] { 2, 2, 1 }, master.Orders.Select(o => o.O_Quantity));
                Assert.All(master.Orders, o =>
                {
                    Assert.Equal("MXFE7", o.Symbol.O_Code);
                    Assert.Equal(OrderSide.Sell, o.O_Side1);
                    Assert.Equal(97, o.O_Price);
                    Assert.Equal(101000001, o.OrderID);
                    Assert.Same(bw.Broker, o.Broker);
                });
                Assert.True(master.IsSplitedOrder);
                Assert.Same(bw.Broker, account.Broker);
            }
        }
    }
}
