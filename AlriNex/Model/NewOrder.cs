/*
 * Order placed by a client, holding its full terms and the quantity still open. Deal lowers the
 * open quantity and stamps the deal time, while Cancel clears it and stamps the cancel time.
 */
using System;
using AlriNex.Enum;


namespace AlriNex.Model
{
	public class NewOrder : AOrder
    {
        public NewOrder(string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif,
                    uint qty, decimal price, decimal triggerPrice)
        {
            this.Account = account;
            this.SymbolName = symbol;

            this.OrdType = ordType;
            this.Direction = direction;
            this.OrdTIF = tif;

            this.Qty = qty;
            // Starts equal to Qty; only Deal and Cancel lower it.
            this.PendingQty = qty;
            this.Price = price;
            this.TriggerPrice = triggerPrice;

            this.OrderTime = DateTime.Now;
            // Built after OrderTime is set, so the key carries the creation time.
            this.Key = new OrderKey(ID, OrderTime, price, triggerPrice, ordType);
        }

        public void Deal(uint dealQty)
        {
            // E.g. qty 10 after Deal(3) leaves PendingQty 7, and Qty stays 10.
            this.PendingQty -= dealQty;
            this.LastDealTime = DateTime.Now;
        }

        public void Deal()
        {
            this.PendingQty = 0;
            this.LastDealTime = DateTime.Now;
        }

        /// <summary>
        /// Qty keeps the original size.
        /// </summary>
        public void Cancel()
        {
            this.PendingQty = 0;
            this.CancelTime = DateTime.Now;
        }

        public override string ToString()
        {
            return String.Format("[{0}: {1}, {2}, {3}, {4}, {5}, {6}, {7}]", 
                                ID, SymbolName, OrdType, Direction, OrdTIF, Qty, Price, TriggerPrice);
        }
	}
}
