using Core.BaseBroker;
using Core.MCOrderInterface;
using Xunit;

namespace Tests.OrderLogic
{
    public class MasterOrderTests
    {
        // Replies of the broker orders fold into the master order's state; the engine adds the
        // dealt and cancelled quantities before it asks.
        [Fact]
        public void Replies_FoldIntoTheMasterState()
        {
            var master = new MasterOrder { Quantity = 5, State = MasterOrderState.Sending };
            master.State = master.GetUpdateStateByOrderReply(OrderReplyFlag.SendSucessed);
            Assert.Equal(MasterOrderState.SendOK, master.State);
            master.State = master.GetUpdateStateByOrderReply(OrderReplyFlag.Submited);
            Assert.Equal(MasterOrderState.OrderOK, master.State);

            master.DealedQty += 2;
            master.State = master.GetUpdateStateByDealReply(DealReplyFlag.Dealing);
            Assert.Equal(MasterOrderState.PartDeal, master.State);

            master.State = MasterOrderState.Cancelling;
            master.CanceledQty += 3;
            master.State = master.GetUpdateStateByOrderReply(OrderReplyFlag.Changed);
            Assert.Equal(MasterOrderState.Canceled, master.State);
            Assert.True(master.Finished);

            // Switching to market: once the cancels are back, the rest is sent again.
            var switching = new MasterOrder { Quantity = 5, DealedQty = 1, CanceledQty = 4, State = MasterOrderState.AutoSwitching };
            Assert.Equal(MasterOrderState.Sending, switching.GetUpdateStateByOrderReply(OrderReplyFlag.Changed));

            // A reject during a modify ends the modify, and a full deal ends the order.
            var modifying = new MasterOrder { Quantity = 5, State = MasterOrderState.Modify_Cancelling };
            Assert.Equal(MasterOrderState.OrderOK, modifying.GetUpdateStateByOrderReply(OrderReplyFlag.Rejected));
            modifying.DealedQty = 5;
            Assert.Equal(MasterOrderState.DealAll, modifying.GetUpdateStateByDealReply(DealReplyFlag.Dealed));
        }
    }
}
