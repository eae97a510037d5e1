/*
 * Base order data shared by new, cancel and modify orders. Each order takes the next value of one
 * process-wide 16-bit counter when constructed, and OrderID combines that value with the creation
 * day. OrderKey bundles the values that NewOrder fixes at creation.
 */
using System;
using AlriNex.Enum;
using AlriNex.Support;


namespace AlriNex.Model
{
    public struct OrderKey
    {
        public readonly ushort Id;
        public readonly DateTime OrderTime;
        public readonly decimal Price;
        public readonly decimal TriggerPrice;
        public readonly EOrderType OrdType;

        internal OrderKey(ushort id, DateTime ordTime, decimal price, decimal triggerPrice, EOrderType ordType)
        {
            this.Id = id;
            this.OrderTime = ordTime;
            this.Price = price;
            this.TriggerPrice = triggerPrice;
            this.OrdType = ordType;
        }        
    }


    public abstract class AOrder
    {
        private static object _SEQ_LOCK = new Object();
        /// <summary>
        /// Shared by every AOrder subtype, so cancels and modifies use up IDs too.
        /// </summary>
        private static ushort _SEQUENCE = 0;

        /// <summary>
        /// Wraps after 65535, when the next value is 1, so 0 is never issued and IDs repeat every
        /// 65535 orders.
        /// </summary>
        protected static ushort NextSequence()
        {
            lock(_SEQ_LOCK)
            {
                if (_SEQUENCE == 65535) _SEQUENCE = 0;
                return (_SEQUENCE = (ushort)(_SEQUENCE + 1));
            }
        }

        /// <summary>
        /// Last value issued, read without the lock.
        /// </summary>
        protected static ushort CurrentSequence()
        {
            return _SEQUENCE;
        }


        /// <summary>
        /// The field initializer runs at construction, before the subclass constructor body.
        /// </summary>
        private readonly ushort _ID = NextSequence();
        public ushort ID { get { return _ID; } }

        /// <summary>
        /// Day of month the order was created on.
        /// </summary>
        private readonly int _Day = DateTime.Now.Day;

        /// <summary>
        /// Day of month and ID in hex; e.g. day 15 and ID 26 give "0f001a". The day is the one the
        /// order was created on, so the value stays the same after midnight.
        /// </summary>
        public string OrderID { get {  return _Day.ToString("x").PadLeft(2, '0') + _ID.ToString("x").PadLeft(4, '0'); } }

        /// <summary>
        /// Set only by NewOrder; cancel and modify orders keep the default.
        /// </summary>
        public OrderKey Key { get; protected set; }
        public string SymbolName { get; internal set; }
        public string Account { get; internal set; }

        public EOrderType OrdType { get; internal set; }
        public EDirection Direction { get; internal set; }
        public ETimeInForce OrdTIF { get; internal set; }

        /// <summary>
        /// Qty is the order quantity, and PendingQty is what remains unfilled.
        /// </summary>
        public uint Qty { get; internal set; }
        public uint PendingQty { get; internal set; }
        public decimal Price { get; internal set; }
        public decimal TriggerPrice { get; internal set; }

        public DateTime OrderTime { get; internal set; }
        public DateTime LastDealTime { get; internal set; }
        public DateTime CancelTime { get; internal set; }

        
        protected AOrder()
        {
        }
    }
}
