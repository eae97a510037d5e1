/*
 * Tests parse an order group from its registry string and check that ToString gives back the same
 * text. They also check the wash and allowance choice that GetOrderType makes for three price
 * types under the TXF setting.
 */
using Core.BaseBroker;
using Core.Setting.OrderGroupList;
using Xunit;

namespace SettingTests
{
    public class OrderGroupTests
    {
        /// <summary>
        /// Entries are separated by '|' and each is a list of comma-separated key=value pairs. The
        /// first entry is the TXF setting. The "Default#Y#" prefix marks the default setting and
        /// switches it on. The last two entries are timers: "AutoChangeOrder#,5,N,0" gives 5
        /// seconds with the switch off, and "OrderNoResponse#,20,Y" gives 20 seconds with the check
        /// on.
        /// </summary>
        private const string Text =
            "MasterSymbol=TXF,SymbolMod=TXF#M1#,Market=0,MarketOrder=0,LimitOrder=2,StopOrder=1,StopLimitOrder=1,AllowancePoint=2,PreDeal=True,AutoSpliteOrder=10,DayTrade=False,WashStartTime=84500,WashEndTime=134500,MultiplePrice=1,StockMode=0,CleanTime=13:44:00|" +
            "Default#Y#MasterSymbol=主圖代號,SymbolMod=主圖代號,Market=0,MarketOrder=0,LimitOrder=0,StopOrder=2,StopLimitOrder=1,AllowancePoint=0,PreDeal=False,AutoSpliteOrder=0,DayTrade=False,WashStartTime=-1,WashEndTime=-1,MultiplePrice=1,StockMode=0,CleanTime=|" +
            "AutoChangeOrder#,5,N,0|OrderNoResponse#,20,Y|";

        // The registry string gives the group's settings, default and timers, and the group
        // writes the same string back.
        [Fact]
        public void OrderGroup_ParsesAndWritesItsRegistryString()
        {
            var group = new OrderGroup(Text);

            OrderSetting txf = group.Get("TXF");
            // Worked mapping from the text: LimitOrder=2 and StopOrder=1 both read as Concession,
            // StopLimitOrder=1 reads as LimitAndTrigger, and Market=0 reads as TwFuture.
            Assert.Equal(LimitOrderType.Concession, txf.LimitOrder);
            Assert.Equal(StopOrderType.Concession, txf.StopOrder);
            Assert.Equal(StopLimitOrderType.LimitAndTrigger, txf.StopLimitOrder);
            Assert.Equal(MarketType.TwFuture, txf.Market);
            // "TXF#M1#" in SymbolMod puts "M1" under the SwitchMonth mode.
            Assert.Equal("M1", txf.SymbolMod.Modes[SymbolSettingType.SwitchMonth]);
            Assert.Equal("13:44:00", txf.CleanTime);
            Assert.True(group.UseDefault);
            Assert.Equal("主圖代號", group.DefaultSetting.MasterSymbol);
            Assert.Equal(5, group.AutoMarketSeconds);
            Assert.False(group.UseAutoMarket);
            Assert.True(group.UseNoResponse);
            Assert.Equal(20, group.NoResponseSeconds);

            // The round trip is exact, including the empty CleanTime of the default and the
            // trailing '|'.
            Assert.Equal(Text, group.ToString());
        }

        // Whether a limit or stop order goes through the wash machine, and with an allowance,
        // follows the order setting.
        [Theory]
        [InlineData(OrderPType.Limit, true, true)]
        [InlineData(OrderPType.Stop, true, true)]
        [InlineData(OrderPType.Market, false, false)]
        public void GetOrderType_FollowsTheSetting(OrderPType ptype, bool wash, bool allowance)
        {
            OrderSetting txf = new OrderGroup(Text).Get("TXF");

            // Under the TXF setting, Limit and Stop both wash with an allowance, while Market does
            // neither.
            txf.GetOrderType(ptype, out bool doWash, out bool doAllowance);

            Assert.Equal(wash, doWash);
            Assert.Equal(allowance, doAllowance);
        }
    }
}
