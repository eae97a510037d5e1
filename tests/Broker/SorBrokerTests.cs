/*
 * Exercises the FentaVio broker end to end. Each test wraps a new broker in a BrokerProbe,
 * connects as the test certificate's user, and then waits on the probe's reply collections for the
 * state, account, order, deal, inventory and order-list events the broker raises. Market fills are
 * driven by inserting a quote into the MockQuote singleton, which is passed as the extra action of
 * the deal wait. The other two classes check that registering a broker type twice lists it once,
 * and that users with no certificate end in an error state with no account.
 */
using System.Linq;
using AlriNex;
using Core.BaseBroker;
using Xunit;

namespace Tests.Broker
{
    /// <summary>
    /// FentaVio over the SOR gateway stand-in, with the test certificate in the user's store.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class FentaVioTests : IClassFixture<TestCertificate>
    {
        /// <summary>
        /// Builds a TAIFEX futures symbol for a contract code. Each futures test uses its own code,
        /// and the inventory and order queries pick their rows by that code.
        /// </summary>
        private static Symbol TaifexSymbol(string code) => new Symbol(MarketType.TwFuture, "TAIFEX", CommodityCategory.Futures, code, MonthFormat.Normal, "");

        [Fact]
        public void Connect_ListsTheAccountsAndConnects()
        {
            var probe = new BrokerProbe(new FentaVio.FentaVio());
            probe.Connect(TestCertificate.USER);

            // Waits first for the Connected state, then takes the first account list whatever it
            // holds.
            BrokerProbe.Wait(probe.States, s => s.Item1 == StateFlag.Connected);
            var accList = BrokerProbe.Wait(probe.AccLists, a => true);
            Assert.Equal("", accList.Item2);
            var acc = Assert.Single(accList.Item1);
            // The account key is the user ID with "F001-" in front, as in F001-BKTEST01.
            Assert.Equal("F001-" + TestCertificate.USER, acc.AccKey);
            Assert.True(acc.AccMarket.HasFlag(AccMarket.Future));
            // The account's signer must report a serial number, which depends on the certificate
            // the fixture put into the store.
            Assert.NotEmpty(acc.DigSgnCreater.SignerSerialNumber);
            Assert.True(probe.Broker.IsConnected);
        }

        [Fact]
        public void MarketOrder_IsAckedAndFilledAtTheQuotePrice()
        {
            var probe = new BrokerProbe(new FentaVio.FentaVio());
            var acc = probe.ConnectAndGetAccount(TestCertificate.USER);
            // Price 0 with a Market type, and a positive quantity of 2 for a buy.
            var order = probe.Broker.CreateOrder(acc, TaifexSymbol("MXFB7"), 0, 2, OrderPType.Market, OrderEType.New, TimeInForce.ROD, "");

            Assert.Equal("", probe.Broker.SendOrder(order));
            // The acknowledgement carries the very order object that was sent.
            var ack = BrokerProbe.Wait(probe.OrderReplies, r => r.Item1 == OrderReplyFlag.SendSucessed);
            Assert.Same(order, ack.Item2);

            // The quote inserted at 17250 for MXFB7 is the price the deal is expected to report.
            var deal = BrokerProbe.Wait(probe.Deals, d => d.Item1 == DealReplyFlag.Dealed, () => MockQuote.GetInstance().InsertQuote("MXFB7", "TAIFEX", 17250m));
            Assert.Same(order, deal.Item2);
            Assert.Equal(17250, deal.Item3.ThisDealPrice);
            // The fill updates the order object itself: 2 filled, state Filled, and an order
            // number assigned.
            Assert.Equal(2, order.FilledQuantity);
            Assert.Equal(OrderState.Filled, order.State);
            Assert.False(string.IsNullOrEmpty(order.OrderNo));
        }

        [Fact]
        public void RestingLimitOrder_IsCancelled()
        {
            var probe = new BrokerProbe(new FentaVio.FentaVio());
            var acc = probe.ConnectAndGetAccount(TestCertificate.USER);
            // A buy limit at 100 is far below the 16500 to 17250 quotes used elsewhere, and no
            // quote is inserted here.
            var order = probe.Broker.CreateOrder(acc, TaifexSymbol("MXFC7"), 100, 1, OrderPType.Limit, OrderEType.New, TimeInForce.ROD, "");
            probe.Broker.SendOrder(order);
            // The cancel is issued only after this exact order is reported Submited.
            BrokerProbe.Wait(probe.OrderReplies, r => r.Item1 == OrderReplyFlag.Submited && r.Item2 == order);

            // A true return only starts the cancel. The outcome is the later Changed reply.
            Assert.True(probe.Broker.CancelOrder(order));

            var reply = BrokerProbe.Wait(probe.OrderReplies, r => r.Item1 == OrderReplyFlag.Changed);
            Assert.Same(order, reply.Item2);
            // Item4 of the Changed reply must be 1, matching the order's single lot.
            Assert.Equal(1, reply.Item4);
            Assert.Equal(OrderState.Cancelled, order.State);
        }

        [Fact]
        public void InventoryQuery_ReturnsTheFilledPosition()
        {
            var probe = new BrokerProbe(new FentaVio.FentaVio());
            var acc = probe.ConnectAndGetAccount(TestCertificate.USER);
            // A quantity of -3 makes a sell of 3. The position reports BuySell.Sell and a quantity
            // of 3.
            var order = probe.Broker.CreateOrder(acc, TaifexSymbol("MXFD7"), 0, -3, OrderPType.Market, OrderEType.New, TimeInForce.ROD, "");
            probe.Broker.SendOrder(order);
            BrokerProbe.Wait(probe.OrderReplies, r => r.Item1 == OrderReplyFlag.SendSucessed);
            BrokerProbe.Wait(probe.Deals, d => d.Item1 == DealReplyFlag.Dealed, () => MockQuote.GetInstance().InsertQuote("MXFD7", "TAIFEX", 16800m));

            // The answer arrives on probe.Inventories. The wait skips any snapshot without an
            // MXFD7 row.
            probe.Broker.QueryInventory(acc);

            var inventories = BrokerProbe.Wait(probe.Inventories, i => i.Any(p => p.Symbol.M_Code == "MXFD7"));
            var position = inventories.Single(p => p.Symbol.M_Code == "MXFD7");
            Assert.Same(acc, position.Account);
            Assert.Equal(BuySell.Sell, position.BuySell);
            Assert.Equal(3, position.Quantity);
        }

        [Fact]
        public void OrderQuery_ReturnsTheOrdersWithTheirFills()
        {
            var probe = new BrokerProbe(new FentaVio.FentaVio());
            var acc = probe.ConnectAndGetAccount(TestCertificate.USER);
            var order = probe.Broker.CreateOrder(acc, TaifexSymbol("MXFE7"), 0, 1, OrderPType.Market, OrderEType.New, TimeInForce.ROD, "");
            probe.Broker.SendOrder(order);
            BrokerProbe.Wait(probe.OrderReplies, r => r.Item1 == OrderReplyFlag.SendSucessed);
            BrokerProbe.Wait(probe.Deals, d => d.Item1 == DealReplyFlag.Dealed, () => MockQuote.GetInstance().InsertQuote("MXFE7", "TAIFEX", 16500m));

            probe.Broker.QueryOrder(acc);

            // Rows are matched by the order number that the fill left on the order.
            var orders = BrokerProbe.Wait(probe.OrderLists, l => l.Any(o => o.OrderNo == order.OrderNo));
            var queried = orders.Single(o => o.OrderNo == order.OrderNo);
            // AccRec must be the same account instance that ConnectAndGetAccount returned.
            Assert.Same(acc, queried.AccRec);
            Assert.Equal(OrderState.Filled, queried.State);
            Assert.Equal(1, queried.FilledQuantity);
            // With one fill of 1 lot at 16500, the average price is that fill's price.
            Assert.Equal(16500, queried.FilledAvgPrice);
        }

        [Fact]
        public void OrderForAMarketTheAccountCannotTrade_IsReportedAsSendFailed()
        {
            var probe = new BrokerProbe(new FentaVio.FentaVio());
            var acc = probe.ConnectAndGetAccount(TestCertificate.USER);
            var order = probe.Broker.CreateOrder(acc, new Symbol(MarketType.TwStock, "TWSE", CommodityCategory.Stk, "2330", MonthFormat.Normal, ""), 600, 1, OrderPType.Limit, OrderEType.Cash, TimeInForce.ROD, "");

            Assert.NotEqual("", probe.Broker.SendOrder(order));

            // Takes the first reply for this order of any kind, so a reply other than SendFailed
            // fails the test instead of being skipped.
            var reply = BrokerProbe.Wait(probe.OrderReplies, r => r.Item2 == order);
            Assert.Equal(OrderReplyFlag.SendFailed, reply.Item1);
            Assert.Contains("TwsNew", reply.Item3);
            Assert.Equal(OrderState.Failed, order.State);
        }
    }

    public class BrokerManagerTests
    {
        [Fact]
        public void RegisteredBroker_IsListedOnceByItsDescription()
        {
            // BrokerManager.Manager is shared by all tests, so other code may have registered this
            // type already. The Single filter counts only FentaVio entries.
            BrokerManager.Manager.RegisterFutureBroker(typeof(FentaVio.FentaVio));
            BrokerManager.Manager.RegisterFutureBroker(typeof(FentaVio.FentaVio));

            var info = Assert.Single(BrokerManager.Manager.FutureTypeInfos, i => i.Type == typeof(FentaVio.FentaVio));
            Assert.Equal(FentaVio.FentaVio.BROKER_NAME, info.Name);
            Assert.Empty(BrokerManager.Manager.StockTypeInfos);
        }
    }

    /// <summary>
    /// Signing brokers log on with no certificate for the user: the account is dropped and the
    /// connection fails.
    /// </summary>
    public class NoCertificateTests
    {
        [Fact]
        public void TelmeTro_WithoutCertificate_FailsWithNoAccount()
        {
            var probe = new BrokerProbe(new TelmeTro.TelmeTro());
            probe.Connect("NOCERT01");

            // User NOCERT01 has no certificate in the store. Connecting still ends in an Error
            // state.
            var state = BrokerProbe.Wait(probe.States, s => s.Item1 == StateFlag.Error);
            Assert.Contains("無下單帳號可用", state.Item2);
            // The account list is still raised, with zero accounts.
            Assert.Equal(0, BrokerProbe.Wait(probe.AccLists, a => true).Item1.Count);
            Assert.False(probe.Broker.IsConnected);
        }

        [Fact]
        public void BraroNorCreater_WithoutCertificate_FailsWithTheSignerError()
        {
            var probe = new BrokerProbe(new FentaVio.FentaVio());
            probe.Connect("NOCERT02");

            var state = BrokerProbe.Wait(probe.States, s => s.Item1 == StateFlag.Error);
            // The message is the account key, a colon, the signer's ERR_NO_CERT text and another
            // colon, as in "F001-NOCERT02: " + ERR_NO_CERT + ":".
            Assert.Contains("F001-NOCERT02: " + SecuComp.SecuCompSigner.ERR_NO_CERT + ":", state.Item2);
            Assert.Equal(0, probe.Broker.AccRecs.Count);
        }
    }
}
