using ATPluginInterface;
using Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;
using Tests.Broker;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// The host's order and quote calls through the TallaLio brand's ImplMCTP, behind the
    /// verification, with FentaVio over the SOR gateway stand-in; prices are ticks the host serves
    /// on the quote pipe.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class OrderTests : IClassFixture<TestCertificate>
    {
        private const int TRADER = 7;

        // The order group and account as the property window hands them over.
        private static readonly TraderAdditionalParams Chosen = new TraderAdditionalParams();

        static OrderTests()
        {
            Chosen.ParseAccountInformation("[期]Default", HostSession.ACCOUNT);
        }

        private static int Place(HostSession session, MTPA_OrdrCtgry category, int quantity, double limit = 0)
        {
            var order = new MTPA_SOrder3 { Action = MTPA_OrdrActn.eMTPA_OA_Buy, Type = MTPA_OrdrType.eMTPA_OT_Entry, Category = category, Quantity = quantity, LimitPrice = limit };
            return ((MTPA_ITradingPlugin3)session.Plugin).PlaceOrder(TRADER, HostSession.SYMBOL, Chosen.AcInfo, Chosen, order);
        }

        private static HostSession Connected()
        {
            var session = new HostSession();
            session.ConnectBehindVerification();
            ((MTPA_ITradingPlugin)session.Plugin).CreateTrader(HostSession.SYMBOL, TRADER);
            session.Tick("TAIFEX", "MXFB7", 17250);
            return session;
        }

        // A subscribed symbol's served ticks reach the host as its real-time ask, trade and bid.
        [Fact]
        public void SubscribeToRT_ServedTicksReachTheHost()
        {
            using (HostSession session = Connected())
            {
                ((MTPA_ITradingPluginSymbology)session.Plugin).SubscribeToRT(HostSession.SYMBOL);
                session.Tick("TAIFEX", "MXFB7", 17260);

                var tick = HostSession.Wait(session.Host.Ticks, t => t.Item2 == MTPA_RTPriceType.eMTPA_RTPT_Trade);
                Assert.Equal((HostSession.SYMBOL, 17260.0), (tick.Item1, tick.Item3));
            }
        }

        // A market order is filled at the served price: the host is told the fill and the new
        // market position.
        [Fact]
        public void MarketOrder_HostGetsTheFillAndThePosition()
        {
            using (HostSession session = Connected())
            {
                int id = Place(session, MTPA_OrdrCtgry.eMTPA_OC_Market, 2);

                var filled = HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_Filled, () => session.Tick("TAIFEX", "MXFB7", 17250));
                Assert.Equal((2, 17250.0), (filled.Item3, filled.Item4));
                var position = HostSession.Wait(session.Host.Positions, p => p.Item3 != 0);
                Assert.Equal((HostSession.SYMBOL, Chosen.AcInfo, 2, 17250.0), (position.Item1, position.Item2, position.Item3, position.Item4));
            }
        }

        // A buy limit below the market rests; modified above the market (the engine cancels it and
        // sends it again at the new price) it is filled at a later tick, and the broker counts
        // no working order.
        [Fact]
        public void RestingLimitOrder_ModifiedAcrossTheMarket_IsFilled()
        {
            using (HostSession session = Connected())
            {
                int id = Place(session, MTPA_OrdrCtgry.eMTPA_OC_Limit, 1, 17000);
                session.Tick("TAIFEX", "MXFB7", 17250);
                HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_Submitted && o.Item5 == "委託成功");

                var order = new MTPA_SOrder3 { Action = MTPA_OrdrActn.eMTPA_OA_Buy, Type = MTPA_OrdrType.eMTPA_OT_Entry, Category = MTPA_OrdrCtgry.eMTPA_OC_Limit, Quantity = 1, LimitPrice = 17300 };
                ((MTPA_ITradingPluginOrders3Modify)session.Plugin).ModifyOrder(TRADER, id, HostSession.SYMBOL, Chosen.AcInfo, Chosen, order, MTPA_ModifiableOrderFields.eMTPA_MOF_Price);
                HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_PreModified);
                HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_Submitted && o.Item5 == "委託成功");

                var filled = HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_Filled, () => session.Tick("TAIFEX", "MXFB7", 17250));
                Assert.Equal(1, filled.Item3);
                Assert.Equal(1, HostSession.Wait(session.Host.Positions, p => p.Item3 != 0).Item3);
                Assert.Equal(0, session.BrokerOrderCount);
            }
        }

        // A resting limit order is cancelled: the host is told, and no position is reported.
        [Fact]
        public void RestingLimitOrder_Cancelled_HostIsTold()
        {
            using (HostSession session = Connected())
            {
                int id = Place(session, MTPA_OrdrCtgry.eMTPA_OC_Limit, 1, 17000);
                session.Tick("TAIFEX", "MXFB7", 17250);
                HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_Submitted && o.Item5 == "委託成功");

                ((MTPA_ITradingPlugin)session.Plugin).CancelOrder(TRADER, id);

                HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_Cancelled);
                Assert.DoesNotContain(session.Host.Positions, p => p.Item3 != 0);
            }
        }

        // An order placed without trader parameters goes out to the broker on the first order
        // group.
        [Fact]
        public void MarketOrder_WithoutTraderParameters_GoesToTheBroker()
        {
            using (HostSession session = Connected())
            {
                var order = new MTPA_SOrder3 { Action = MTPA_OrdrActn.eMTPA_OA_Buy, Type = MTPA_OrdrType.eMTPA_OT_Entry, Category = MTPA_OrdrCtgry.eMTPA_OC_Market, Quantity = 1 };
                int id = ((MTPA_ITradingPlugin3)session.Plugin).PlaceOrder(TRADER, HostSession.SYMBOL, Chosen.AcInfo, null, order);

                HostSession.Wait(session.Host.Orders, o => o.Item1 == id && o.Item2 == MTPA_OrdrsStatus.eMTPA_OS_Sent);
            }
        }

    }
}
