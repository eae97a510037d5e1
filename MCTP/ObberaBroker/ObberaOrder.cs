using Core.BaseBroker;

namespace ObberaBroker
{
    public class ObberaOrder : Order
    {
        /// <summary>
        /// Stays -1 until set by this assembly or a subclass.
        /// </summary>
        protected int axWorkID = -1;

        public ObberaOrder() : base()
        {
            // Every constructor must set the Obbera month format on Symbol, or symbols format
            // their months differently.
            Symbol.SetOMonthFormat(MonthFormat.Obbera);
        }
        public ObberaOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log)
            : base(acc, symb, pri, qty, ptype, etype, tif, log)
        {
            Symbol.SetOMonthFormat(MonthFormat.Obbera);
        }

        public int AxWorkID
        {
            get { return axWorkID; }
            internal set { axWorkID = value; }
        }
    }
}
