using System;

namespace Core.PELRATOR
{
    public partial class PELRATOR
    {
        /// <summary>
        /// Static, so the order-id state is shared across every PELRATOR instance; reads and writes
        /// of the id and date belong under this lock.
        /// </summary>
        static object _MC_ORDER_ID_LOCK = new object();
        static DateTime _LAST_ORDERID_DATE = DateTime.Now.Date;
        static int _MC_ORDER_ID = 0;
    }
}
