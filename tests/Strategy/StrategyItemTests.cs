/*
 * Tests feed a StrategyItem with signal dictionaries from Signal and, through NewItem, record each
 * of its events as a string in one list. Each test can then assert the exact order of state
 * messages, cancels, closes and covers. UpdateStateByActionRule evaluates the RulePair returned by
 * GetRulePairEvent, and ManualEnable overrides it by hand. ToValueString and MakeData give the
 * stored form and the diffed form of the same item.
 */
using System;
using System.Collections.Generic;
using Core.Strategy;
using DiffSnapshotLib;
using Xunit;

namespace StrategyTests
{
    public class StrategyItemTests
    {
        /// <summary>
        /// MasterSymbolName and StrategyName combine into the item's StrategySymbol "TXF_S1", which
        /// appears in every state message.
        /// </summary>
        private static Dictionary<string, string> Signal(int position, double netProfit)
        {
            return new Dictionary<string, string>
            {
                ["MasterSymbolName"] = "TXF",
                ["StrategyName"] = "S1",
                ["ActionRuleName"] = "R1",
                ["AccountInfo"] = "9A95-1234567",
                ["MarketPosition"] = position.ToString(),
                ["NetProfit"] = netProfit.ToString(),
            };
        }

        private static StrategyItem NewItem(RulePair rule, List<string> moves)
        {
            var item = new StrategyItem();
            // Returns the rule only for its own name; with a null rule every lookup gives null, so
            // the item runs without a rule.
            item.GetRulePairEvent += name => name == rule?.Name ? rule : null;
            // Position moves record the MarketPosition they act on, so "close 2" means closing a
            // position of 2.
            item.OnShevlesCoverPosition += s => moves.Add("cover " + s.MarketPosition);
            item.ShevlesOrderCancelFix += s => moves.Add("cancel");
            item.OffShevlesClosePosition += s => moves.Add("close " + s.MarketPosition);
            item.OnStrategyStateChanged += (time, symbol, msg) => moves.Add(symbol + ":" + msg);
            return item;
        }

        // The rule takes the strategy off when its profit falls below -1000 and back on only when
        // it passes 0: going off cancels and closes the position, going on covers it; the first
        // state moves nothing.
        [Fact]
        public void UpdateStateByActionRule_FollowsRulePairWithPositionFixes()
        {
            var rule = new RulePair { Name = "R1", OnShelvesRule = "NetProfit>0", OffShelvesRule = "NetProfit<-1000" };
            var moves = new List<string>();
            StrategyItem item = NewItem(rule, moves);

            item.SetValue(Signal(2, 500));
            // Profit 500 > 0 moves the item from undecided to on, and only the state message is
            // raised, with no position moves.
            item.UpdateStateByActionRule(false);
            Assert.True(item.IsOnShelves);
            Assert.Equal(new[] { "TXF_S1:未判斷→上架(規則[R1])" }, moves);

            moves.Clear();
            item.SetValue(Signal(2, -1500));
            // Profit -1500 < -1000 takes the item off: the state message comes first, then a
            // cancel, then a close of position 2.
            item.UpdateStateByActionRule(false);
            Assert.Equal(StrategyState.OffShelves, item.StrategyState);
            Assert.Equal(new[] { "TXF_S1:上架→下架(規則[R1])", "cancel", "close 2" }, moves);

            moves.Clear();
            item.SetValue(Signal(-1, -500));
            // Profit -500 meets neither rule, so the item stays off and raises nothing.
            item.UpdateStateByActionRule(false);
            Assert.False(item.IsOnShelves);
            Assert.Empty(moves);

            // Profit 10 > 0 puts the item back on and covers the current position of -1.
            item.SetValue(Signal(-1, 10));
            item.UpdateStateByActionRule(false);
            Assert.True(item.IsOnShelves);
            Assert.Equal(new[] { "TXF_S1:下架→上架(規則[R1])", "cover -1" }, moves);
        }

        // The app's switch takes the strategy off by hand whatever the rule says, and back on.
        [Fact]
        public void ManualEnable_TakesStrategyOffAndBackOn()
        {
            var moves = new List<string>();
            StrategyItem item = NewItem(null, moves);
            item.SetValue(Signal(3, 0));
            // Even without a rule the first evaluation puts the item on, so the manual switch
            // below starts from that state.
            item.UpdateStateByActionRule(false);
            moves.Clear();

            // Switching off raises the state change, a cancel and a close of 3, in that order.
            item.ManualEnable = false;
            Assert.Equal(StrategyState.ManualOff, item.StrategyState);
            Assert.Equal(new[] { "TXF_S1:上架→手動下架(手動)", "cancel", "close 3" }, moves);

            moves.Clear();
            // Switching back on restores the item and covers 3.
            item.ManualEnable = true;
            Assert.True(item.IsOnShelves);
            Assert.Equal(new[] { "TXF_S1:手動下架→上架(手動)", "cover 3" }, moves);
        }

        // A malformed rule leaves the state as it was and reports the error.
        [Fact]
        public void UpdateStateByActionRule_MalformedRuleLogsAndKeepsState()
        {
            // "NetProfit about 3" has no comparison, so evaluating it fails.
            var rule = new RulePair { Name = "R1", OffShelvesRule = "NetProfit about 3" };
            var moves = new List<string>();
            var errors = new List<string>();
            StrategyItem item = NewItem(rule, moves);
            item.OnErrLog += errors.Add;
            item.SetValue(Signal(1, 0));

            item.UpdateStateByActionRule(false);

            // The failed rule leaves the state None, raises no moves, and logs one error naming
            // the rule.
            Assert.Equal(StrategyState.None, item.StrategyState);
            Assert.Empty(moves);
            Assert.Contains("R1", Assert.Single(errors));
        }

        // The value string the strategy window keeps gives back the same item, manual switch too.
        [Fact]
        public void ToValueString_SetValueRestoresItem()
        {
            var item = new StrategyItem();
            item.SetValue(Signal(-2, 300));
            item.ManualEnable = false;

            var restored = new StrategyItem();
            var values = new Dictionary<string, string>();
            // The value string is pairs joined by '&', each a name and value joined by '='.
            foreach (string part in item.ToValueString().Split('&'))
            {
                string[] pair = part.Split('=');
                values[pair[0]] = pair[1];
            }
            restored.SetValue(values);

            Assert.Equal("TXF_S1", restored.StrategySymbol);
            Assert.Equal(-2, restored.MarketPosition);
            // The manual switch survives the round trip along with the signal values.
            Assert.False(restored.ManualEnable);
            // Values keeps the text as it was set, "300".
            Assert.Equal("300", restored.Values["NetProfit"]);
        }

        // The app's strategy list gets a row again only when the strategy's data changed.
        [Fact]
        public void MakeData_DiffsByContent()
        {
            var item = new StrategyItem();
            item.SetValue(Signal(1, 100));
            StrategyItem_DataObject[] last = { item.MakeData() };

            // A fresh object with the same content counts as no change, so IsClear is true.
            var same = new DiffDataSnapshot<string, StrategyItem_DataObject>(new[] { item.MakeData() }, last);
            item.SetValue(Signal(1, 200));
            // After NetProfit changes to 200, the row with the same key "TXF_S1" is reported as
            // modified.
            var changed = new DiffDataSnapshot<string, StrategyItem_DataObject>(new[] { item.MakeData() }, last);

            Assert.True(same.IsClear);
            Assert.Equal("TXF_S1", Assert.Single(changed.Mod).idx);
            // The modified row carries the new value.
            Assert.Equal("200", changed.Mod[0].Values["NetProfit"]);
        }
    }
}
