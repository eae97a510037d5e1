/*
 * Models one order sent to a broker and the deals filled against it. The constructors stamp the
 * send time and turn a signed quantity into a side and a size; the broker, keys and fill totals
 * are then set from outside as replies come in. Fill detail is appended through AddDeal, while
 * FilledQuantity and FilledAmount are kept apart from it, so FilledAvgPrice follows only those two
 * totals. DealReplyData builds one deal, either from a single fill or as the difference of a
 * running total.
 */
using System;
using System.Collections.Generic;

namespace Core.BaseBroker
{
    /// <summary>
    /// 送往券商的一筆委託
    /// </summary>
    public class Order
    {
        private readonly List<DealReplyData> _deals = new List<DealReplyData>();

        /// <summary>
        /// LastTime starts equal to SendingTime, so an order with no later update reads the same
        /// time in both.
        /// </summary>
        public Order()
        {
            SendingTime = DateTime.Now;
            LastTime = SendingTime;
        }

        /// <summary>
        /// qty 為負數時為賣單
        /// </summary>
        public Order(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log) : this()
        {
            AccRec = acc;
            Symbol = symb;
            O_Price = pri;
            // A quantity of -3 gives Sell with O_Quantity 3; zero falls to Buy with quantity 0.
            O_Quantity = Math.Abs(qty);
            O_Side1 = qty < 0 ? OrderSide.Sell : OrderSide.Buy;
            O_PType = ptype;
            O_EType = etype;
            O_TIF = tif;
            LastMsg = log ?? "";
        }

        public BaseBroker Broker { get; set; }
        public AccRec AccRec { get; set; }
        public Symbol Symbol { get; set; }

        public int TradeID { get; set; }
        public int OrderID { get; set; }
        public string OrderGroupName { get; set; }
        /// <summary>
        /// 送單序號 (由 Broker 送單時給定)
        /// </summary>
        public string RegID { get; set; }
        public string CancelKey { get; set; }
        public string AckKey { get; set; }
        public string ReplyKey { get; set; }
        public string OrigOrderKey { get; set; }
        public string AmendOrderKey { get; set; }
        public string OrderNo { get; set; }

        public OrderState State { get; set; } = OrderState.Pending;
        public OrderSide O_Side1 { get; set; } = OrderSide.Buy;
        /// <summary>
        /// SideLost maps to an empty BS code, so ToString shows only the first side's letter, e.g.
        /// "B".
        /// </summary>
        public OrderSide O_Side2 { get; set; } = OrderSide.SideLost;
        public string O_BSCode1 => ToBSCode(O_Side1);
        public string O_BSCode2 => ToBSCode(O_Side2);
        public OrderPType O_PType { get; set; }
        public OrderEType O_EType { get; set; }
        public TimeInForce O_TIF { get; set; }
        public double O_Price { get; set; }
        public double O_TriggerPrice { get; set; }
        public int O_Quantity { get; set; }

        public int FilledQuantity { get; set; }
        public double FilledAmount { get; set; }
        /// <summary>
        /// Example: 3 filled for an amount of 300 gives 100; with nothing filled it returns 0
        /// instead of dividing by zero.
        /// </summary>
        public double FilledAvgPrice => FilledQuantity > 0 ? FilledAmount / FilledQuantity : 0;
        public int CanceledQuantity { get; set; }
        public IReadOnlyList<DealReplyData> Deals => _deals;

        public int MultipleQty { get; set; } = 1;
        public double MultiplePrice { get; set; } = 1;
        public double OrigPrice { get; set; }
        public bool PreDeal { get; set; }

        public string LastMsg { get; set; } = "";
        public DateTime SendingTime { get; set; }
        public DateTime LastTime { get; set; }
        public DateTime? LastCancelSendingTime { get; set; }
        public string TTime { get; set; }
        public int TDayYYYYMMDD { get; set; }

        /// <summary>
        /// 記錄一筆成交明細 (成交量與金額由委託池累計)
        /// </summary>
        public void AddDeal(DealReplyData deal)
        {
            // The lock keeps adds from several reply threads from running into each other; Deals
            // hands out the same list without taking this lock.
            lock (_deals) _deals.Add(deal);
        }

        private static string ToBSCode(OrderSide side)
        {
            switch (side)
            {
                case OrderSide.Buy: return "B";
                case OrderSide.Sell: return "S";
                default: return "";
            }
        }

        public override string ToString()
        {
            return $"OrderID={OrderID}, RegID={RegID}, OrderNo={OrderNo}, Acc={AccRec?.AccKey}, Symbol={Symbol?.O_Code}, {O_BSCode1}{O_BSCode2}, {O_PType}, {O_EType}, {O_TIF}, Price={O_Price}, Qty={O_Quantity}, Filled={FilledQuantity}, Canceled={CanceledQuantity}, State={State}";
        }
    }

    /// <summary>
    /// 一次成交回報的內容
    /// </summary>
    public struct DealReplyData
    {
        public string DealTime { get; private set; }
        public int ThisQty { get; private set; }
        public double ThisDealPrice { get; private set; }
        public double ThisAvgPrice { get; private set; }
        public double ThisAmount { get; private set; }

        /// <summary>
        /// 單筆成交
        /// </summary>
        public static DealReplyData BuildDealbySingle(string time, double price, int qty)
        {
            // A single fill's average is its own price and its amount is price times quantity,
            // e.g. 2 at 50 gives 100.
            return new DealReplyData { DealTime = time, ThisQty = qty, ThisDealPrice = price, ThisAvgPrice = price, ThisAmount = price * qty };
        }

        /// <summary>
        /// 累計成交: totalQty 是至今的成交總量，本次成交量為扣掉已成交量後的差額
        /// </summary>
        public static DealReplyData BuildDealbySummary(string time, double price, int totalQty, int filledQty)
        {
            // Example: total 5 with 3 already filled records 2 at this price; when totalQty is not
            // above filledQty the quantity comes out 0 or negative.
            return BuildDealbySingle(time, price, totalQty - filledQty);
        }
    }
}
