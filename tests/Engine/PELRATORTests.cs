using System.Linq;
using AlriNex;
using Core;
using Core.BaseBroker;
using Core.MCOrderInterface;
using Core.PELRATOR;
using Core.PELRATOR.SettingList;
using Core.Setting.BrokerConnect;
using Tests.Broker;
using Tests.Host;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// The order engine's jobs through its public calls, with FentaVio over the SOR gateway stand-in.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class PELRATORTests : IClassFixture<TestCertificate>
    {
        // The licence server refuses the broker's verification: the broker is not connected, and
        // the host is told the error state with the refusal's message.
        [Fact]
        public void Start_VerificationRefused_BrokerStaysUnconnected()
        {
            using (var session = new EngineSession())
            {
                session.Engine.Start();

                var refusal = HostSession.Wait(session.States, s => s.Item1 == StateFlag.Error);
                Assert.Contains("下單機驗證失敗", refusal.Item2);
                Assert.False(session.Engine.IsConnected);
                Assert.Empty(session.AccountLists);
                Assert.DoesNotContain(session.States, s => s.Item1 == StateFlag.Connected);
            }
        }

        // Behind a passed verification the broker connects and lists its account; Close
        // disconnects it.
        [Fact]
        public void StartBehindVerification_ConnectsAndListsAccounts_CloseDisconnects()
        {
            using (var session = new EngineSession())
            {
                session.StartBehindVerification();

                var accounts = HostSession.Wait(session.AccountLists, a => true);
                Assert.Equal("HN", accounts.Item1);
                Assert.Equal(new[] { EngineSession.ACCOUNT }, accounts.Item2);
                Assert.True(session.Engine.IsConnected);
                Assert.Contains(EngineSession.ACCOUNT, session.Engine.GetAccountList());

                session.Engine.Close();

                HostSession.Wait(session.States, s => s.Item1 == StateFlag.LogonDisconnected);
                Assert.False(session.Engine.IsConnected);
            }
        }

        // A market order placed by hand (kept ROD) goes to the broker and is acknowledged; the
        // host's ticks reach the mock exchange's quote and fill it at that price. The
        // replies reach the host as the master order's states and its deal.
        [Fact]
        public void MarketOrder_IsAckedAndFilledAtTheQuotePrice()
        {
            using (var session = new EngineSession())
            {
                session.StartBehindVerification();
                int id = session.Place("TXFJ7", OrderPType.Market, BuySell.Buy, 0, 0, 2, isAutoOrder: false);
                HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.OrderOK);

                var deal = HostSession.Wait(session.Deals, d => d.Item1.OrderID == id, () => Assert.True(session.Engine.QuoteApi_OnReceive("TAIFEX", "TXFJ7", 20270101, 100000, 17250)));
                Assert.Equal(17250, deal.Item2.ThisDealPrice);
                Assert.Equal(MasterOrderState.DealAll, deal.Item1.State);
                Assert.Equal(2, deal.Item1.DealedQty);
            }
        }

        // A limit order rests at the exchange; CancelOrder cancels it and the host is told.
        [Fact]
        public void RestingLimitOrder_IsCancelled()
        {
            using (var session = new EngineSession())
            {
                session.StartBehindVerification();
                int id = session.Place("TXFK7", OrderPType.Limit, BuySell.Buy, 100, 0, 1);
                HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.OrderOK);

                session.Engine.CancelOrder(id);

                HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.Canceled);
            }
        }

        // A modify cancels the resting order and sends it again with the new price and quantity.
        [Fact]
        public void Modify_ReplacesPriceAndQuantity()
        {
            using (var session = new EngineSession())
            {
                session.StartBehindVerification();
                int id = session.Place("TXFL7", OrderPType.Limit, BuySell.Buy, 100, 0, 1);
                HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.OrderOK);

                Assert.Equal(id, session.Engine.ModifyOrder(id, 101, 0, 3));

                var resent = HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.OrderOK);
                Assert.Equal(101, resent.Item4);
                var order = session.Engine.GetNowAllMasterOrderDatasForDisplay().Single(o => o.OrderID == id);
                Assert.Equal(3, order.OrigQty);
                Assert.Equal(101, order.OrigOrderPrice);
            }
        }

        // A limit order of a group that washes limit orders into allowance (concession) orders
        // asks the host for the symbol's ticks and waits for one that crosses its price, then goes to the broker as a limit order at that
        // tick's price and fills at a later tick.
        [Fact]
        public void WashOrder_IsSentWhenATickCrossesItsPrice()
        {
            using (var session = new EngineSession("MasterSymbol=TXFM7,SymbolMod=主圖代號,LimitOrder=2|Default#Y#MasterSymbol=主圖代號,SymbolMod=主圖代號|"))
            {
                var quoteRequests = new System.Collections.Concurrent.ConcurrentQueue<string>();
                session.Engine.OnWashSubscribeQuotation += (exch, symbol) => quoteRequests.Enqueue(exch + "/" + symbol);
                session.StartBehindVerification();
                int id = session.Place("TXFM7", OrderPType.Limit, BuySell.Buy, 100, 0, 1);
                HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.Washing);
                Assert.Contains("TAIFEX/TXFM7", quoteRequests);

                Assert.True(session.Engine.QuoteApi_OnReceive("TAIFEX", "TXFM7", 20270101, 100000, 101));
                Assert.True(session.Engine.QuoteApi_OnReceive("TAIFEX", "TXFM7", 20270101, 100001, 99));

                var sent = HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.OrderOK);
                Assert.Equal(99, sent.Item4);
                var deal = HostSession.Wait(session.Deals, d => d.Item1.OrderID == id, () => Assert.True(session.Engine.QuoteApi_OnReceive("TAIFEX", "TXFM7", 20270101, 100002, 99)));
                Assert.Equal(99, deal.Item2.ThisDealPrice);
            }
        }

        // The broker's inventory holds a filled position, and its order list the filled order.
        [Fact]
        public void Queries_InventoryAndOrdersOfTheBroker()
        {
            using (var session = new EngineSession())
            {
                session.StartBehindVerification();
                int id = session.Place("TXFQ7", OrderPType.Market, BuySell.Sell, 0, 0, 3, isAutoOrder: false);
                string orderNo = HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.OrderOK).Item3;
                HostSession.Wait(session.Deals, d => d.Item1.OrderID == id, () => session.Engine.QuoteApi_OnReceive("TAIFEX", "TXFQ7", 20270101, 100000, 16800));

                session.Engine.QueryInventory();

                var inventory = HostSession.Wait(session.Inventories, i => i.Item1.Any(p => p.Symbol.M_Code == "TXFQ7"));
                var position = inventory.Item1.Single(p => p.Symbol.M_Code == "TXFQ7");
                Assert.Equal(BuySell.Sell, position.BuySell);
                Assert.Equal(3, position.Quantity);

                session.Engine.QueryOrder(inventory.Item2, position.Account);

                var order = HostSession.Wait(session.OrderLists, l => l.Item1.Any(o => o.OrderNo == orderNo)).Item1.Single(o => o.OrderNo == orderNo);
                Assert.Equal(OrderState.Filled, order.State);
                Assert.Equal(16800, order.FilledAvgPrice);
            }
        }

        // A stop-limit order in a group that does not allow them is refused with the rule's
        // message and reaches no broker.
        [Fact]
        public void OrderBreakingTheGroupRule_IsRefusedWithItsMessage()
        {
            using (var session = new EngineSession("Default#Y#MasterSymbol=主圖代號,SymbolMod=主圖代號,StopLimitOrder=0|"))
            {
                session.StartBehindVerification();

                int id = session.Place("TXFN7", OrderPType.StopLimit, BuySell.Buy, 100, 99, 1, placed: false);

                var reply = HostSession.Wait(session.OrderReplies, r => r.Item2 == id);
                Assert.Equal(MasterOrderState.Null, reply.Item1);
                Assert.Contains("一般商品設定錯誤", reply.Item5);
            }
        }

        // A connection whose broker can't be loaded ends Start; the engine is not left busy, so a
        // later Start or Close is not refused.
        [Fact]
        public void Start_BrokerFailsToLoad_EngineIsNotLeftBusy()
        {
            using (var session = new EngineSession())
            {
                using (var list = new SettingList())
                {
                    var setting = list.CreateSetting(ETradeModule.Future, MCKind.Tallalio, "", session.RegistryPath, "").Base;
                    setting.BrokerConnectInformations.Add(new BrokerConnectInformation { Enable = true, Broker = "NoSuchBroker", BrokerName = "None", Host = "none.example:1", ID = "X", Password = "pw" });
                    setting.SaveRegistry();
                }
                session.Restart();

                session.Engine.Start();

                Assert.False(session.Engine.IsConnectionBusy);
            }
        }

    }
}
