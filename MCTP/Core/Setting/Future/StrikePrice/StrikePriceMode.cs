using System;
using System.Globalization;

namespace Core.Setting.Future.StrikePrice
{
    /// <summary>
    /// 履約價模組: the strike step of an option series, to turn a price into a strike.
    /// </summary>
    public class StrikePriceMode
    {
        public double Step { get; private set; }

        public StrikePriceMode(double step)
        {
            Step = step;
        }

        /// <summary>
        /// Rounds price to the nearest strike and moves it offset strikes up or down. False
        /// when no positive strike results.
        /// </summary>
        public bool Find(ref double price, int offset)
        {
            if (Step <= 0)
                return false;
            double strike = (Math.Round(price / Step, MidpointRounding.AwayFromZero) + offset) * Step;
            if (strike <= 0)
                return false;
            price = strike;
            return true;
        }

        /// <summary>
        /// The strike as written in a Taiwan option symbol: no group separators, no trailing zeros.
        /// </summary>
        public string ToTwNormal(double price)
        {
            return price.ToString("0.####", CultureInfo.InvariantCulture);
        }
    }
}
