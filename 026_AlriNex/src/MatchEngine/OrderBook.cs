/*
 * Keeps one side's resting orders for the matching engine, ordered by whichever comparer the
 * constructor receives. The static comparers set price-time priority: market orders first, then
 * best price, then earliest OrderTime, then Id. Stop books order by the trigger price that fires
 * first. The ICollection members pass straight through to the sorted dictionary keyed by each
 * order's Key, so enumeration, First and Find all see orders in priority order.
 */
using AlriNex.Enum;
using AlriNex.Model;
using AlriNex.Support;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlriNex.MatchEngine
{
    /// <summary>
    /// 一個委託簿
    /// </summary>
    /// <threadsafety static="false" instance="false"/>
    public class OrderBook : ICollection<NewOrder>
    {
        /// <summary>
        /// 取得買/賣方向
        /// </summary>
        public EDirection Direction { get; private set; }

        /// <summary>
        /// 取得委託記錄本
        /// </summary>
        public IDictionary<OrderKey, NewOrder> Book { get; }

        /// <summary>
        /// 賣方記錄本排序
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_SELL = GenericComparer<OrderKey>.Create((x, y) =>
            {
                // Market orders carry no price to rank by, so they come before every priced order
                // and rank among themselves by time only.
                if (x.OrdType == EOrderType.Market || y.OrdType == EOrderType.Market)
                {
                    if (x.OrdType != y.OrdType)
                    {
                        return x.OrdType == EOrderType.Market ? -1 : 1;
                    }
                    return CompareFirst(x, y);
                }

                // Ascending price: the cheapest ask is best. For asks at 101, 100 and 100, the two
                // at 100 come first, in OrderTime order.
                var result = x.Price.CompareTo(y.Price);

                return result != 0 ? result : CompareFirst(x, y);
            });

        /// <summary>
        /// 買方記錄本排序
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_BUY = GenericComparer<OrderKey>.Create((x, y) =>
            {
                if (x.OrdType == EOrderType.Market || y.OrdType == EOrderType.Market)
                {
                    if (x.OrdType != y.OrdType)
                    {
                        return x.OrdType == EOrderType.Market ? -1 : 1;
                    }
                    return CompareFirst(x, y);
                }

                // Arguments are swapped so bids sort descending: the highest bid comes first.
                var result = y.Price.CompareTo(x.Price);

                return result != 0 ? result : CompareFirst(x, y);
            });

        /// <summary>
        /// 停損委託賣方記錄本排序
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_STOP_SELL = GenericComparer<OrderKey>.Create((x, y) =>
            {
                // Descending trigger, because sell stops fire when the price falls to the trigger.
                // With triggers 105, 100 and 95, the one at 105 fires first.
                var result = y.TriggerPrice.CompareTo(x.TriggerPrice);

                return result != 0 ? result : CompareFirst(x, y);
            });

        /// <summary>
        /// 停損委託買方記錄本排序
        /// </summary>
        public static readonly IComparer<OrderKey> SORT_STOP_BUY = GenericComparer<OrderKey>.Create((x, y) =>
        {
            // Ascending trigger, because buy stops fire when the price rises to the trigger, so
            // the lowest trigger fires first.
            var result = x.TriggerPrice.CompareTo(y.TriggerPrice);

            return result != 0 ? result : CompareFirst(x, y);
        });

        /// <summary>
        /// 用下單時間 / 單號排序
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int CompareFirst(OrderKey x, OrderKey y)
        {
            // The Id fallback stops two distinct orders from comparing as equal. The
            // SortedDictionary would treat such keys as duplicates, and Add would then throw.
            var result = x.OrderTime.CompareTo(y.OrderTime);

            if (result == 0)
            {
                result = x.Id.CompareTo(y.Id);
            }

            return result;
        }

        /// <summary>
        /// 初始化委託簿
        /// </summary>
        /// <param name="direction">買/賣方向</param>
        public OrderBook(EDirection direction, IComparer<OrderKey> comparer)
        {
            Direction = direction;
            // All lookups, adds and removes go through the comparer rather than key equality.
            Book = new SortedDictionary<OrderKey, NewOrder>(comparer);
        }

        /// <summary>
        /// 取得委託簿內的第一筆有效委託
        /// </summary>
        /// <returns></returns>
        public NewOrder First()
        {
            // On an empty book this yields the default pair, whose Value is null. The stop-trigger
            // loop ends on that null.
            return Book.FirstOrDefault().Value;
        }

        public int Count
        {
            get { return Book.Count; }
        }

        public bool IsReadOnly
        {
            get { return Book.IsReadOnly; }
        }

        public void Add(NewOrder item)
        {
            // Throws if a key comparing equal to this order's key is already present.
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
            // Copies values in book priority order.
            var cpArray = Book.Values.ToArray();

            Array.Copy(cpArray, 0, array, arrayIndex, cpArray.Length);
        }

        public bool Remove(NewOrder item)
        {
            return Book.Remove(item.Key);
        }

        public IEnumerator<NewOrder> GetEnumerator()
        {
            return Book.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// 尋找委託簿中的委託
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public NewOrder Find(string orderID)
        {
            // Linear scan over the whole book, because the dictionary is keyed by OrderKey and not
            // by order ID.
            return Book.Select(o => o.Value).FirstOrDefault(o => o.OrderID == orderID);
        }

        public override string ToString()
        {
            return string.Format("Count = {0}", Count);
        }
    }
}
