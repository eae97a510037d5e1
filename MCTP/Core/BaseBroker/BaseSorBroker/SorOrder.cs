/*
 * Represents a SOR order. It is either created as a new order through the base constructor or
 * rebuilt from one row of an order query table, with deal details from the same query added
 * afterwards. Row values are looked up by field name, and unknown codes fall back to fixed
 * defaults.
 */
using System;
using System.Globalization;
using Core.BaseBroker.BaseSorBroker.SorCsApi;

namespace Core.BaseBroker.BaseSorBroker
{
    /// <summary>
    /// SOR 委託: 新單，或由委託查詢的委託表資料建立
    /// </summary>
    public class SorOrder : Order
    {
        /// <summary>
        /// Raw SOR state from the query row; State holds the mapped general state.
        /// </summary>
        public TSorOrderSt SorOrderState { get; set; }

        public SorOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log)
            : base(acc, symb, pri, qty, ptype, etype, tif, log)
        {
        }

        /// <summary>
        /// 委託表欄位: OrgSorRID, OrdNo, Side, PriType, TIF, Pri, Qty, DealQty, CancelQty, OrderSt
        /// </summary>
        public SorOrder(Symbol symb, string[] flds, SorFields fields, AccRec acc)
        {
            // Returns an empty string when the field is not defined or its index lies past the
            // row, so a short row yields defaults instead of an exception.
            Func<string, string> v = name => fields[name] != null && fields[name].Index < flds.Length ? flds[fields[name].Index] : "";
            AccRec = acc;
            Symbol = symb;
            OrigOrderKey = v("OrgSorRID");
            // The original request ID also serves as AckKey, and the order number as
            // AmendOrderKey.
            AckKey = OrigOrderKey;
            OrderNo = v("OrdNo");
            AmendOrderKey = OrderNo;
            // Any side other than "S", including empty, is read as Buy.
            O_Side1 = v("Side") == "S" ? OrderSide.Sell : OrderSide.Buy;
            // Unrecognised price types, including empty, become StopLimit; unrecognised TIF values
            // become ROD.
            O_PType = v("PriType") == "M" ? OrderPType.Market : v("PriType") == "L" ? OrderPType.Limit : v("PriType") == "S" ? OrderPType.Stop : OrderPType.StopLimit;
            O_TIF = v("TIF") == "I" ? TimeInForce.IOC : v("TIF") == "F" ? TimeInForce.FOK : TimeInForce.ROD;
            // Invariant culture keeps the decimal point fixed whatever the machine's locale;
            // values that fail to parse become 0.
            double.TryParse(v("Pri"), NumberStyles.Any, CultureInfo.InvariantCulture, out double pri);
            O_Price = pri;
            int.TryParse(v("Qty"), out int qty);
            O_Quantity = qty;
            // FilledQuantity is not read from the row; it grows as AddDealDetail adds each deal.
            int.TryParse(v("CancelQty"), out int canceled);
            CanceledQuantity = canceled;
            int.TryParse(v("OrderSt"), out int st);
            SorOrderState = (TSorOrderSt)st;
            // Accepted maps to Committed, and Finished and the exchange-killed states map to
            // Cancelled; any state not listed becomes Sent.
            switch (SorOrderState)
            {
                case TSorOrderSt.Accepted: State = OrderState.Committed; break;
                case TSorOrderSt.PartFilled: State = OrderState.PartDealed; break;
                case TSorOrderSt.FullFilled: State = OrderState.Filled; break;
                case TSorOrderSt.NewReject: State = OrderState.Failed; break;
                case TSorOrderSt.Finished:
                case TSorOrderSt.ExchgKilled:
                case TSorOrderSt.ExchgKilled2:
                case TSorOrderSt.ExchgKilled3: State = OrderState.Cancelled; break;
                default: State = OrderState.Sent; break;
            }
        }

        /// <summary>
        /// 委託查詢的成交明細: 成交時間, 成交價, 成交量
        /// </summary>
        public void AddDealDetail(string[] flds)
        {
            // Rows with fewer than three fields are skipped, and values that fail to parse count
            // as 0.
            if (flds.Length < 3) return;
            double.TryParse(flds[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double price);
            int.TryParse(flds[2], out int qty);
            var deal = DealReplyData.BuildDealbySingle(flds[0], price, qty);
            FilledQuantity += deal.ThisQty;
            FilledAmount += deal.ThisAmount;
            AddDeal(deal);
        }
    }
}
