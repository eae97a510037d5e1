using System;
using Core.BaseBroker;

namespace Core.BusinessLogic.Concession
{
    /// <summary>
    /// How allowance points turn into a price: futures move one point a tick, Taiwan stocks by the
    /// tick of their price band.
    /// </summary>
    public enum ConcessionLogicsType
    {
        Future,
        Stock,
    }

    /// <summary>
    /// Gives the price of an order that concedes a number of ticks to be filled: a buy pays more,
    /// a sell takes less.
    /// </summary>
    public class ConcessionCalculator
    {
        public ConcessionLogicsType Type { get; }

        public ConcessionCalculator(ConcessionLogicsType type)
        {
            Type = type;
        }

        public double GetPrice(double price, BuySell action, int points)
        {
            int sign = action == BuySell.Buy ? 1 : -1;
            if (Type == ConcessionLogicsType.Future)
                return price + sign * points;
            for (int i = 0; i < points; i++)
                price += sign * StockTick(sign > 0 ? price : price - 0.000001);
            return Math.Round(price, 2);
        }

        /// <summary>
        /// Tick of a Taiwan stock price band; a falling price takes the tick of the band below.
        /// </summary>
        private static double StockTick(double price)
        {
            if (price < 10) return 0.01;
            if (price < 50) return 0.05;
            if (price < 100) return 0.1;
            if (price < 500) return 0.5;
            if (price < 1000) return 1;
            return 5;
        }
    }
}
