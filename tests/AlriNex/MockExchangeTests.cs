/*
 * Drives MockExchange end to end through comma-separated order strings and checks its replies, and
 * also tests OrderBook directly. Exchange() turns every callback into a text line on a blocking
 * queue, and Next() pulls lines until one starts with the wanted prefix. xUnit makes a new
 * instance per test, so each test has its own queue.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AlriNex;
using AlriNex.Enum;
using AlriNex.Factory;
using AlriNex.MatchEngine;
using AlriNex.Model;
using Xunit;

namespace Tests.AlriNex
{
    public class MockExchangeTests
    {
        readonly BlockingCollection<string> _events = new BlockingCollection<string>();

        MockExchange Exchange(IMatchEngineFactory factory)
        {
            var ex = new MockExchange(factory);
            ex.OnAck += (send, key, acct, symb) => _events.Add($"ack {send} {key} {acct} {symb}");
            ex.OnDeal += (key, acct, symb, dir, px, qty, ordQty) => _events.Add($"deal {acct} {dir} {px} {qty}");
            ex.OnCancel += (key, ordQty, cancelQty, msg) => _events.Add($"cancel {key} {cancelQty}");
            // Split on spaces, a modify line gives the original key, new key, account, symbol,
            // quantity and price as parts 1 to 6; for an ack, part 2 is the key.
            ex.OnModify += (mod, orig, key, acct, symb, qty, px, trig) => _events.Add($"modify {orig} {key} {acct} {symb} {qty} {px}");
            ex.OnReject += (key, msg) => _events.Add($"reject {key} {msg}");
            return ex;
        }

        string Next(string prefix)
        {
            string e;
            // Each take waits up to 5 s. Lines of other kinds are dropped, so a reply read past is
            // lost to later Next calls, and a silent exchange ends the test with TimeoutException.
            while (_events.TryTake(out e, 5000))
                if (e.StartsWith(prefix)) return e;
            throw new TimeoutException("no " + prefix);
        }

        [Fact]
        public void MarketOrderFillsAtTheMockQuotePrice()
        {
            new MarketEngineFactory().GetEngineInstance("MKT1|TSE");
            MockQuote.GetInstance().InsertQuote("MKT1", "TSE", 101.5m);
            var ex = Exchange(new MarketEngineFactory());

            ex.NewOrder("1,ACC1,MKT1|TSE,M,B,R,3,0,0");

            Assert.Equal("deal ACC1 Buy 101.5 3", Next("deal"));
        }

        [Fact]
        public void PairedLimitBuyFillsAtRestingSellAndIocRemainderIsCancelled()
        {
            var ex = Exchange(new PairedEngineFactory());

            ex.NewOrder("1,SELLER,PAIR1,L,S,R,10,100,0");
            // The buy for 15 at up to 101 meets the resting sell of 10 at 100. Both sides deal 10
            // at 100, and the unfilled 5 of the immediate-or-cancel buy is cancelled.
            ex.NewOrder("2,BUYER,PAIR1,L,B,I,15,101,0");

            var deals = new[] { Next("deal"), Next("deal") };
            Assert.Contains("deal BUYER Buy 100 10", deals);
            Assert.Contains("deal SELLER Sell 100 10", deals);
            Assert.EndsWith(" 5", Next("cancel"));
        }

        [Fact]
        public void ModifyAndCancelRepliesNameTheOrdersAccountAndSymbol()
        {
            var ex = Exchange(new PairedEngineFactory());
            ex.NewOrder("1,ACC9,PAIR2,L,B,R,5,90,0");
            var key = Next("ack 1").Split(' ')[2];

            // The reply carries a new key in part 2, and the cancel that follows must name that
            // key rather than the original one.
            ex.ModifyOrder($"2,{key},PAIR2,3,91,0");
            Assert.EndsWith(" ACC9 PAIR2", Next("ack 2"));
            var modify = Next("modify").Split(' ');
            Assert.Equal(new[] { key, "ACC9", "PAIR2", "3", "91" }, new[] { modify[1], modify[3], modify[4], modify[5], modify[6] });

            ex.CancelOrder($"3,{modify[2]},PAIR2");
            Assert.EndsWith(" ACC9 PAIR2", Next("ack 3"));
            Assert.Equal($"cancel {modify[2]} 3", Next("cancel"));
        }

        [Fact]
        public void MixedMarketAndLimitBookKeepsEveryOrder()
        {
            foreach (var dir in new[] { EDirection.Buy, EDirection.Sell })
            {
                var book = new OrderBook(dir, dir == EDirection.Buy ? OrderBook.SORT_BUY : OrderBook.SORT_SELL);
                // A price of 0 makes a market order, so each book holds two market orders and
                // three limits.
                var orders = new[] { 100m, 0m, 99m, 0m, 101m }.Select(px => new NewOrder("A", "S",
                    px == 0 ? EOrderType.Market : EOrderType.Limit, dir, ETimeInForce.ROD, 1, px, 0)).ToList();
                orders.ForEach(book.Add);

                // market orders first, in time order, then limits best price first
                var first = book.Take(2).ToList();
                Assert.All(first, o => Assert.Equal(EOrderType.Market, o.OrdType));
                Assert.True(first[0].ID < first[1].ID);
                // Index 2 is the best limit: 101 for buys, 99 for sells.
                Assert.Equal(dir == EDirection.Buy ? 101m : 99m, book.ElementAt(2).Price);
                Assert.All(orders, o => Assert.True(book.Remove(o)));
                Assert.Empty(book);
            }
        }

        [Fact]
        public void PairedModifiedStopOrderWaitsForItsTrigger()
        {
            var ex = Exchange(new PairedEngineFactory());
            ex.NewOrder("1,SELLER,PAIR3,L,S,R,5,100,0");
            ex.NewOrder("2,BUYER,PAIR3,S,B,R,5,0,105");
            var key = Next("ack 2").Split(' ')[2];

            // The stop's trigger moves from 105 to 106. A cancel of the full 5 shows that none of
            // it traded against the sell at 100.
            ex.ModifyOrder($"3,{key},PAIR3,5,0,106");
            var modified = Next("modify").Split(' ')[2];
            ex.CancelOrder($"4,{modified},PAIR3");

            // untraded: the cancel still finds the whole quantity
            Assert.Equal($"cancel {modified} 5", Next("cancel"));
        }

        [Fact]
        public void SlowPairedMarketOrderAgainstRestingMarketOrderLeavesTheEngineWorking()
        {
            var ex = Exchange(new SlowPairedEngineFactory());
            ex.NewOrder("1,SELLER,SLOW1,M,S,R,2,0,0");
            // Two market orders meet with no price. The full 2 returned on cancel shows they did
            // not trade.
            ex.NewOrder("2,BUYER,SLOW1,M,B,R,2,0,0");
            var buy = Next("ack 2").Split(' ')[2];

            ex.CancelOrder($"3,{buy},SLOW1");

            Assert.Equal($"cancel {buy} 2", Next("cancel"));
        }

    }
}
