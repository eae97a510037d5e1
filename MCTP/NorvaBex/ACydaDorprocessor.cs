using System.Collections.Generic;
using Logger;

namespace NorvaBex
{
    /// <summary>
    /// Base of the checks the host calls with a vendor and a signal: Process returns a success or
    /// failure code. Gives each vendor's registry places (as its brand's login writes them) and
    /// a log under LogChannel.
    /// </summary>
    public abstract class ACydaDorprocessor
    {
        protected abstract string LogChannel { get; }

        public abstract int Process(string vendor, string signal);

        // vendor (trading server name) -> MultiCharts folder under TS Support, data-feed AES key
        private static readonly Dictionary<string, string[]> _vendors = new Dictionary<string, string[]>
        {
            { "Obbera", new[] { "Obbera MultiCharts", "<DATAFEEDS_AES_KEY>" } },
            { "TallaLio64", new[] { "TallaLio MultiCharts64", "<DATAFEEDS_AES_KEY>" } },
        };

        /// <summary>
        /// Data-feed key under HKCU\SOFTWARE, where the brand login keeps the encrypted account.
        /// </summary>
        protected string GetDataFeedRegPath(string vendor)
        {
            return @"TS Support\" + _vendors[vendor][0] + @"\DataFeeds\FENVIVIA";
        }

        /// <summary>
        /// Trading server key under HKCU.
        /// </summary>
        protected string GetTradingServerRegPath(string vendor)
        {
            return @"Software\TS Support\" + _vendors[vendor][0] + @"\TraderServer\" + vendor;
        }

        protected string GetBrokerKey(string vendor)
        {
            return _vendors[vendor][1];
        }

        protected void WriteLog(string msg)
        {
            MCLogger.GetInstance(LogChannel, string.Empty).Info(msg);
        }
    }
}
