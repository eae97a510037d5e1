/*
 * Keeps one side of the book as a sorted map from each order's key to the order, exposed as a
 * collection of orders. The comparer passed in sets the order: the static comparers give
 * best-price order for limit books and nearest-trigger order for stop books, with time and then Id
 * as tie-breakers. Enumeration, First and Find all follow that sorted order, so the first order
 * seen is the next one to match or trigger.
 */
using AlriNex.Enum;
using AlriNex.Model;
using AlriNex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlriNex.MatchEngine
{
    public class OrderBook : ICollection<NewOrder>
    {
        #region Static part

        /// <summary>
        /// Time priority: earlier OrderTime first, then lower Id when times are equal; returns 0
        /// only for keys equal in both.
        /// </summary>
        static int CompareFirst(OrderKey x, OrderKey y)
        {
            int res = x.OrderTime.CompareTo(y.OrderTime);
            if (res == 0)
            {
                res = x.Id.CompareTo(y.Id);
            }
            return res;
        }

        /// <summary>
        /// At least one side is a market order: a market order comes before a limit order, and two
        /// market orders go by time.
        /// </summary>
        static int CompareMarket(OrderKey x, OrderKey y)
        {
            if (x.OrdType == y.OrdType) return CompareFirst(x, y);
            return x.OrdType == EOrderType.Market ? -1 : 1;
        }

        /// <summary>
        /// Lowest ask first among limit orders. Example: asks at 101 and 99 enumerate as 99 then
        /// 101, and two asks at 99 go by time.
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_SELL
            = GenericComparer<OrderKey>.Create((x, y) =>
            {
                // Market orders sort ahead of every limit order and keep time priority among
                // themselves; limit orders sort by price.
                if (x.OrdType == EOrderType.Market || y.OrdType == EOrderType.Market) return CompareMarket(x, y);
                var res = x.Price.CompareTo(y.Price);
                if (res == 0) return CompareFirst(x, y);
                return res;
            });

        /// <summary>
        /// Highest bid first: y is compared with x to reverse the order, so bids at 99 and 101
        /// enumerate as 101 then 99.
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_BUY = GenericComparer<OrderKey>.Create((x, y) =>
        {
            if (x.OrdType == EOrderType.Market || y.OrdType == EOrderType.Market) return CompareMarket(x, y);
            var res = y.Price.CompareTo(x.Price);
            if (res == 0) return CompareFirst(x, y);
            return res;
        });

        /// <summary>
        /// Highest trigger first, the sell stop that a falling price reaches first.
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_STOP_SELL = GenericComparer<OrderKey>.Create((x, y) =>
        {
            var res = y.TriggerPrice.CompareTo(x.TriggerPrice);
            if (res == 0) return CompareFirst(x, y);
            return res;
        });

        /// <summary>
        /// Lowest trigger first, the buy stop that a rising price reaches first.
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_STOP_BUY = GenericComparer<OrderKey>.Create((x, y) =>
        {
            var res = x.TriggerPrice.CompareTo(y.TriggerPrice);
            if (res == 0) return CompareFirst(x, y);
            return res;
        });

        #endregion

        public EDirection Direction
        {
            get;
            private set;
        }

        public IDictionary<OrderKey, NewOrder> Book
        {
            get;
        }

        public OrderBook(EDirection direction, IComparer<OrderKey> comparer)
        {
            Direction = direction;
            Book = new SortedDictionary<OrderKey, NewOrder>(comparer);
        }

        public NewOrder First()
        {
            // On an empty map FirstOrDefault returns a default pair whose Value is null, so
            // callers can loop until First() returns null.
            return Book.FirstOrDefault().Value;
        }

        #region ICollection part

        public int Count
        {
            get
            {
                return Book.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return Book.IsReadOnly;
            }
        }

        public void Add(NewOrder item)
        {
            // SortedDictionary.Add throws ArgumentException when the comparer finds an equal key
            // already present.
            Book.Add(item.Key, item);
        }

        public void Clear()
        {
            Book.Clear();
        }

        public bool Contains(NewOrder item)
        {
            return Book.ContainsKey(item.Key);
        }

        public void CopyTo(NewOrder[] array, int arrayIndex)
        {
            Book.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Finds the entry through the comparer using the order's key, not by reference.
        /// </summary>
        public bool Remove(NewOrder item)
        {
            return Book.Remove(item.Key);
        }

        public IEnumerator<NewOrder> GetEnumerator()
        {
            return Book.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public NewOrder Find(string orderID)
        {
            // Linear scan in sorted order by OrderID; returns null when no order matches.
            return Book.Select(o =>
                {
                    return o.Value;
                }).FirstOrDefault(o =>
                {
                    return o.OrderID == orderID;
                });
        }

        #endregion
        #region 狀態顯示介面 

        /// <summary>
        /// 顯示委託簿狀態，確認增減動作是否正確
        /// </summary>
        public override string ToString()
        {
            return string.Format("Count = {0}", Count);
        }
        #endregion
    }
}
