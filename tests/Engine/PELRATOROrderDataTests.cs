using System;
using System.IO;
using System.Linq;
using System.Threading;
using Core.BaseBroker;
using Core.MCOrderInterface;
using EvbeLia.JsonSupport;
using Tests.Broker;
using Tests.Host;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// Master orders kept as JSON files in the running folder's day folders, and the order ids the
    /// engine hands out from them.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class PELRATOROrderDataTests : IClassFixture<TestCertificate>
    {
        private static readonly string DATA = Core.GlobalData.GlobalData.GetInstance().RunningDirectoryPath + "PELRATOROrderDatas";
        private static readonly string TODAY = Path.Combine(DATA, DateTime.Today.ToString("MMdd"));

        // Ids rise by one within the day; each order is saved under its id in today's folder, and
        // the next start restores it (no longer live) and carries the ids on after it.
        [Fact]
        public void OrdersAreSavedAndRestored_IdsCarryOnAfterARestart()
        {
            using (var session = new EngineSession())
            {
                session.StartBehindVerification();
                int id = session.Place("TXFP7", OrderPType.Limit, BuySell.Buy, 100, 0, 1);
                HostSession.Wait(session.OrderReplies, r => r.Item2 == id && r.Item1 == MasterOrderState.OrderOK);
                Assert.Equal(id + 1, session.Engine.GetMCOrderID());

                string file = Path.Combine(TODAY, id.ToString("D10") + ".msOrder");
                var deadline = DateTime.Now.AddSeconds(10);
                while (SavedState(file) != MasterOrderState.OrderOK)
                {
                    Assert.True(DateTime.Now < deadline, "order file not written");
                    Thread.Sleep(20);
                }

                session.Restart();

                var restored = session.Engine.GetNowAllMasterOrderDatasForDisplay().Single(o => o.OrderID == id);
                Assert.Equal("TXFP7", restored.MC_SymbolName);
                Assert.Equal(100, restored.OrigOrderPrice);
                Assert.Equal(MasterOrderState.Null, restored.State);
                Assert.Equal(id + 1, session.Engine.GetMCOrderID());
            }
        }

        /// <summary>
        /// Read sharing the file with the engine's writer, so that its write never fails on it.
        /// </summary>
        private static MasterOrderState? SavedState(string file)
        {
            try
            {
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    return JsonHelper.Deserialize<MasterOrder_DataObject>(reader.ReadToEnd())?.State;
            }
            catch (Exception)
            {
                // not there yet, or half written
                return null;
            }
        }

        // When the day's serials are used up, ids go on in the day's next block (day + 31); at the
        // start, day folders older than the kept 90 days are deleted.
        [Fact]
        public void IdsMoveToTheNextBlock_OldDayFoldersAreDeleted()
        {
            Directory.CreateDirectory(TODAY);
            string full = Path.Combine(TODAY, DateTime.Today.ToString("MMdd") + "999999.msOrder");
            string old = Path.Combine(DATA, DateTime.Today.AddDays(-100).ToString("MMdd"));
            File.WriteAllText(full, "");
            Directory.CreateDirectory(old);
            try
            {
                using (var session = new EngineSession())
                {
                    int next = (DateTime.Today.Month * 100 + DateTime.Today.Day + 31) * 1000000 + 1;
                    Assert.Equal(next, session.Engine.GetMCOrderID());
                    Assert.Equal(next + 1, session.Engine.GetMCOrderID());
                    Assert.False(Directory.Exists(old));
                }
            }
            finally
            {
                File.Delete(full);
                if (Directory.Exists(old))
                    Directory.Delete(old, true);
            }
        }
    }
}
