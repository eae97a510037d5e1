/*
 * Test helper that drives a BaseBroker the way the order engine does. The constructor calls Init
 * and then routes each broker event into its own blocking queue. Connect submits fixed
 * credentials, and Wait takes from a queue until an item matches or ten seconds pass. Wait
 * discards items that do not match, so a later Wait on the same queue will not see them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Core.BaseBroker;
using Xunit;

namespace Tests.Broker
{
    /// <summary>
    /// Connects a broker the way the order engine does and records what it reports.
    /// </summary>
    public sealed class BrokerProbe
    {
        /// <summary>
        /// The two extra parameters default to empty strings rather than null.
        /// </summary>
        private class ConnectParam : IBrokerConnectParam
        {
            public string ConnectHost { get; set; }
            public string ConnectParam_1 { get; set; } = "";
            public string ConnectParam_2 { get; set; } = "";
            public string ConnectID { get; set; }
            public string ConnectPwd { get; set; }
        }

        /// <summary>
        /// Deadline applied to each Wait call.
        /// </summary>
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);

        public BaseBroker Broker { get; }
        public BlockingCollection<Tuple<StateFlag, string>> States { get; } = new BlockingCollection<Tuple<StateFlag, string>>();
        public BlockingCollection<Tuple<AccRecs, string>> AccLists { get; } = new BlockingCollection<Tuple<AccRecs, string>>();
        public BlockingCollection<Tuple<OrderReplyFlag, Order, string, int>> OrderReplies { get; } = new BlockingCollection<Tuple<OrderReplyFlag, Order, string, int>>();
        public BlockingCollection<Tuple<DealReplyFlag, Order, DealReplyData>> Deals { get; } = new BlockingCollection<Tuple<DealReplyFlag, Order, DealReplyData>>();
        public BlockingCollection<RpInventory[]> Inventories { get; } = new BlockingCollection<RpInventory[]>();
        public BlockingCollection<Order[]> OrderLists { get; } = new BlockingCollection<Order[]>();

        public BrokerProbe(BaseBroker broker)
        {
            Broker = broker;
            broker.Init("test");
            // The handlers are attached only after Init, so events raised during Init are not
            // recorded.
            broker.OnConnectionState += (f, m) => States.Add(Tuple.Create(f, m));
            broker.OnCanTradeAccList += (a, m) => AccLists.Add(Tuple.Create(a, m));
            broker.OnOrderReply += (f, o, m, q) => OrderReplies.Add(Tuple.Create(f, o, m, q));
            // The message argument is dropped; Deals keeps only the flag, order and data.
            broker.OnDealReply += (f, o, d, m) => Deals.Add(Tuple.Create(f, o, d));
            broker.OnQueryInventoryReply += i => Inventories.Add(i);
            broker.OnQueryOrderReply += o => OrderLists.Add(o);
        }

        public void Connect(string user)
        {
            // Only the ID varies. A true result means the request was accepted; the connected
            // state arrives later as an event.
            Assert.True(Broker.Connect(new ConnectParam { ConnectHost = "sor.example:7000", ConnectID = user, ConnectPwd = "pw" }));
        }

        /// <summary>
        /// The first recorded item that matches, waiting for it; the price that the match waits on
        /// (<paramref name="tick"/>) is given again whenever nothing came (a price that reaches the
        /// mock exchange before the order is in its book fills nothing).
        /// </summary>
        public static T Wait<T>(BlockingCollection<T> items, Func<T, bool> match, Action tick = null)
        {
            // Measured on the wall clock, so each call can last up to 10 seconds.
            var deadline = DateTime.Now + TIMEOUT;
            while (DateTime.Now < deadline)
            {
                // Waits at most 100 ms per try. When nothing comes, tick runs again, so a price is
                // re-sent about every 100 ms until a match arrives.
                if (!items.TryTake(out T item, 100))
                    tick?.Invoke();
                else if (match(item))
                    return item;
            }
            // Reached when nothing matched before the deadline, including when every item that
            // arrived failed the match.
            throw new TimeoutException("no matching report");
        }

        public AccRec ConnectAndGetAccount(string user)
        {
            Connect(user);
            Wait(States, s => s.Item1 == StateFlag.Connected);
            // Single throws unless the broker lists exactly one account once it is connected.
            return Broker.AccRecs.Single();
        }
    }
}
