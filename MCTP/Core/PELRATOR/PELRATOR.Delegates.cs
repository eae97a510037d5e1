/*
 * Declares the delegate types behind PELRATOR's callbacks. They cover broker state, account lists,
 * order and deal replies, inventory and order query results, log text, order-modify outcomes,
 * connection-close requests, version requests and quotation subscription.
 */
using static MasterOrder;
using Core.BaseBroker;
using Core.MCOrderInterface;
using static Core.BaseBroker.BaseBroker;

namespace Core.PELRATOR
{
    public partial class PELRATOR
    {
        public delegate void BrokerState(StateFlag flag, string message);

        public delegate void AccountList(string broker, string[] accounts, string msg);

        public delegate void OrderReply(MasterOrderState state, int orderId, string orderNo, double orderPrice, double triggerPrice, string message);

        public delegate void DealReply(MasterOrder masterOrder, string orderNp, DealReplyData deal, string message);

        public delegate void QueryInventoryReply(RpInventory[] deals, BrokerWrapper broker);
        public delegate void QueryOrderReply(Order[] orders, BrokerWrapper broker);



        public delegate void PELRATORNormalLogEventHandler(string log);

        /// <summary>
        /// Passes back the original price, trigger price and quantity of the order whose
        /// modification failed.
        /// </summary>
        public delegate void OnModifyOrderFailedEvent(int orderID, double oriPrice, double oriTriggerPrice, int oriQuantity);
        public delegate void OnExternalModifyOKEvent(int orderID, double newPrice, double newTriggerPrice, int newQuantity);

        public delegate void OnNeedMCTPCloseConnectionEvent();

        /// <summary>
        /// This is the only delegate here with a return value; with several subscribers, the
        /// invocation returns the last one's string.
        /// </summary>
        public delegate string RequestMCTPVersionString();

        public delegate void WashSubscribeQuotation(string exch, string symbol);
    }
}
