// Stand-in for the price-trigger ("wash") library libKWMApi: KWMApi keeps each price condition
// that FunSubscribeWM subscribes, checks every tick that FunTickInsert passes against the kept
// conditions, and raises OnSubscribeWM when one is met. It asks for the quotes it needs through
// OnSubscribeQuote/OnUnSubscribeQuote: once when a symbol gets its first condition, once when its
// last condition goes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace libKWMApi
{
    /// <summary>
    /// Kind of condition. BuyL, SellM and CoverL wait for the price to fall to the condition
    /// price; SellL, BuyM and CoverM wait for it to rise to it.
    /// </summary>
    public enum EnLimitStop
    {
        BuyL,
        SellL,
        BuyM,
        SellM,
        CoverM,
        CoverL,
    }

    public class KWMApi : IDisposable
    {
        /// <summary>iADM of FunSubscribeWM and OnSubscribeWMState.</summary>
        public const int ADM_ADD = 0;
        public const int ADM_DELETE = 1;

        /// <summary>iState of OnSubscribeWMState and the result of FunSubscribeWM.</summary>
        public const int STATE_OK = 1;
        public const int STATE_FAILED = 0;

        private class Condition
        {
            public int OrderId;
            public string Exchange;
            public string Symbol;
            public EnLimitStop Type;
            public double Price;
            public double Range;
            public int StartTime;
            public int EndTime;

            public bool IsMetBy(double tickPrice)
            {
                switch (Type)
                {
                    case EnLimitStop.BuyL:
                    case EnLimitStop.SellM:
                    case EnLimitStop.CoverL:
                        return tickPrice <= Price;
                    default:
                        return tickPrice >= Price;
                }
            }

            /// <summary>Times are HHMMSS; 0 and 0, or a negative bound (none set), mean all day, a start after the end spans midnight.</summary>
            public bool IsInTime(int tickTime)
            {
                if ((StartTime == 0 && EndTime == 0) || StartTime < 0 || EndTime < 0)
                    return true;
                if (StartTime <= EndTime)
                    return tickTime >= StartTime && tickTime <= EndTime;
                return tickTime >= StartTime || tickTime <= EndTime;
            }

            /// <summary>A range above 0 is the largest part of the condition price the tick may lie away from it.</summary>
            public bool IsInRange(double tickPrice)
            {
                return Range <= 0 || Math.Abs(tickPrice - Price) <= Price * Range;
            }
        }

        private readonly List<Condition> _conditions = new List<Condition>();
        private bool _disposed;

        public bool IsTraceLog { get; set; }

        public event Action<int, string, double, EnLimitStop> OnSubscribeWM;
        public event Action<int, string, int, int> OnSubscribeWMState;
        public event Action<string> OnErrorLog;
        public event Action<string> OnTraceLog;
        public event Action<string, string, int> OnSubscribeQuote;
        public event Action<string, string, int> OnUnSubscribeQuote;

        public KWMApi(string apiAllowKey)
        {
        }

        /// <summary>
        /// iADM ADD keeps the condition (replacing the order's earlier one), DELETE drops the
        /// order's condition. The result also comes as OnSubscribeWMState.
        /// </summary>
        public int FunSubscribeWM(int orderId, string exch, string symbol, EnLimitStop type, double price, double range, int iADM, int startTime, int endTime)
        {
            var quoteChanges = new List<Tuple<bool, string, string>>();
            int state;
            lock (_conditions)
            {
                Condition old = _conditions.FirstOrDefault(c => c.OrderId == orderId);
                if (iADM == ADM_DELETE)
                {
                    state = old == null ? STATE_FAILED : STATE_OK;
                    if (old != null)
                        RemoveCondition(old, quoteChanges);
                }
                else if (iADM == ADM_ADD && !_disposed && !string.IsNullOrEmpty(symbol) && price > 0)
                {
                    if (old != null)
                        RemoveCondition(old, quoteChanges);
                    var condition = new Condition
                    {
                        OrderId = orderId,
                        Exchange = exch,
                        Symbol = symbol,
                        Type = type,
                        Price = price,
                        Range = range,
                        StartTime = startTime,
                        EndTime = endTime
                    };
                    if (!_conditions.Any(c => c.Exchange == exch && c.Symbol == symbol))
                        quoteChanges.Add(Tuple.Create(true, exch, symbol));
                    _conditions.Add(condition);
                    state = STATE_OK;
                }
                else
                {
                    state = STATE_FAILED;
                }
            }

            if (state == STATE_FAILED)
                OnErrorLog?.Invoke($"FunSubscribeWM refused: OrderID={orderId}, Exch={exch}, Symbol={symbol}, Type={type}, Price={price}, ADM={iADM}");
            Trace($"FunSubscribeWM: OrderID={orderId}, Exch={exch}, Symbol={symbol}, Type={type}, Price={price}, Range={range}, ADM={iADM}, Time={startTime}~{endTime}, State={state}");
            RaiseQuoteChanges(quoteChanges);
            OnSubscribeWMState?.Invoke(orderId, symbol, iADM, state);
            return state;
        }

        /// <summary>
        /// Checks the tick against the conditions of its exchange and symbol. A met condition is
        /// dropped and raised as OnSubscribeWM at the tick price; one met by a tick beyond its range
        /// is dropped and reported as a failed OnSubscribeWMState. False when the API is disposed.
        /// </summary>
        public bool FunTickInsert(string exch, string symbol, int tickDate, int tickTime, double tickPrice)
        {
            var met = new List<Condition>();
            var quoteChanges = new List<Tuple<bool, string, string>>();
            lock (_conditions)
            {
                if (_disposed)
                    return false;
                foreach (Condition condition in _conditions.ToArray())
                {
                    if (condition.Exchange == exch && condition.Symbol == symbol && condition.IsInTime(tickTime) && condition.IsMetBy(tickPrice))
                    {
                        RemoveCondition(condition, quoteChanges);
                        met.Add(condition);
                    }
                }
            }

            foreach (Condition condition in met)
            {
                Trace($"Condition met: OrderID={condition.OrderId}, Symbol={symbol}, Type={condition.Type}, Price={condition.Price}, Tick={tickDate} {tickTime} {tickPrice}");
                if (condition.IsInRange(tickPrice))
                {
                    OnSubscribeWM?.Invoke(condition.OrderId, symbol, tickPrice, condition.Type);
                }
                else
                {
                    OnErrorLog?.Invoke($"Tick beyond range: OrderID={condition.OrderId}, Symbol={symbol}, Price={condition.Price}, Range={condition.Range}, Tick={tickPrice}");
                    OnSubscribeWMState?.Invoke(condition.OrderId, symbol, ADM_ADD, STATE_FAILED);
                }
            }
            RaiseQuoteChanges(quoteChanges);
            return true;
        }

        private void RemoveCondition(Condition condition, List<Tuple<bool, string, string>> quoteChanges)
        {
            _conditions.Remove(condition);
            if (!_conditions.Any(c => c.Exchange == condition.Exchange && c.Symbol == condition.Symbol))
                quoteChanges.Add(Tuple.Create(false, condition.Exchange, condition.Symbol));
        }

        private void RaiseQuoteChanges(List<Tuple<bool, string, string>> quoteChanges)
        {
            foreach (var change in quoteChanges)
            {
                if (change.Item1)
                    OnSubscribeQuote?.Invoke(change.Item2, change.Item3, 1);
                else
                    OnUnSubscribeQuote?.Invoke(change.Item2, change.Item3, 1);
            }
        }

        private void Trace(string message)
        {
            if (IsTraceLog)
                OnTraceLog?.Invoke(message);
        }

        public void Dispose()
        {
            lock (_conditions)
            {
                _disposed = true;
                _conditions.Clear();
            }
        }
    }
}
