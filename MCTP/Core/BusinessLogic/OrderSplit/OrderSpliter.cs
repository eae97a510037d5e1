using System;
using System.Collections.Generic;
using Core.BaseBroker;

namespace Core.BusinessLogic.OrderSplit
{
    /// <summary>
    /// Splits an order into broker orders of at most a given quantity each.
    /// </summary>
    public static class OrderSpliter
    {
        /// <summary>
        /// Broker orders for the parameter, the last one holding what is left: 7 at most 3 each gives
        /// 3, 3 and 1. A maximum of 0 or less leaves the order whole.
        /// </summary>
        public static List<Order> SplitOrder(BaseBroker.BaseBroker broker, OrderParam param, int maxQty)
        {
            List<Order> orders = new List<Order>();
            int sign = param.Quantity < 0 ? -1 : 1;
            int remain = Math.Abs(param.Quantity);
            if (maxQty <= 0)
                maxQty = int.MaxValue;
            while (remain > 0)
            {
                int qty = Math.Min(remain, maxQty);
                remain -= qty;
                Order order = broker.CreateOrder(param.AccRec, param.Symbol, param.Price, sign * qty, param.Ptype, param.Etype, param.Tif, param.Log);
                order.Broker = broker;
                if (param is AdvancedOrderParam adv)
                {
                    order.OrderGroupName = adv.OrderGroupName;
                    order.TradeID = adv.TradeID;
                    order.OrderID = adv.OrderID;
                    order.O_TriggerPrice = adv.O_TriggerPrice;
                    order.MultipleQty = adv.MultipleQty;
                    order.MultiplePrice = adv.MultiplePrice;
                    order.OrigPrice = adv.OrigPrice;
                    order.PreDeal = adv.PreDeal;
                }
                orders.Add(order);
            }
            return orders;
        }
    }
}
