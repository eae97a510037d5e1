using Core.MCOrderInterface;
using DiffSnapshotLib;
using Xunit;

namespace MCOrderInterfaceTests
{
    public class MasterOrderDiffTests
    {
        private static MasterOrder_DataObject Order(int id, double qty)
        {
            return new MasterOrder_DataObject { OrderID = id, MC_SymbolName = "TXF", OrigQty = qty };
        }

        // Rows are matched by OrderID and compared by value: a fresh copy with the same data is
        // no change, a changed quantity is a modification.
        [Fact]
        public void Snapshot_OfTwoPasses_ListsAddedChangedAndRemovedOrders()
        {
            var last = new[] { Order(1, 1), Order(2, 1), Order(4, 1) };
            var now = new[] { Order(1, 2), Order(2, 1), Order(3, 1) };

            var snapshot = new DiffDataSnapshot<int, MasterOrder_DataObject>(now, last);

            Assert.Equal(3, Assert.Single(snapshot.Add).OrderID);
            Assert.Equal(1, Assert.Single(snapshot.Mod).OrderID);
            Assert.Equal(new[] { 4 }, snapshot.Del);
        }
    }
}
