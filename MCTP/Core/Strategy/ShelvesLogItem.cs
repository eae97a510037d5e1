/*
 * Records one shelves change of a strategy and turns it into one tab-separated log line and back.
 * ToString writes the time, symbol and message. TryParse reads such a line, splitting on at most
 * two tabs so the message may contain tabs, and builds the item through BuildShelvesLog, which
 * turns null strings into empty ones.
 */
using System;
using System.Globalization;

namespace Core.Strategy
{
    /// <summary>
    /// One change of a strategy's shelves state.
    /// </summary>
    public class ShelvesLogItem
    {
        /// <summary>
        /// Used with the invariant culture both ways, so '/' is written and read as a slash under
        /// any locale, and lines written by ToString parse back.
        /// </summary>
        private const string TimeFormat = "yyyy/MM/dd HH:mm:ss";

        public DateTime LogTime { get; set; }
        public string StrategySymbol { get; set; } = "";
        public string Msg { get; set; } = "";

        public static ShelvesLogItem BuildShelvesLog(DateTime time, string strategySymbol, string msg)
        {
            // Null symbol or message become empty, so ToString never writes "null" text.
            return new ShelvesLogItem { LogTime = time, StrategySymbol = strategySymbol ?? "", Msg = msg ?? "" };
        }

        /// <summary>
        /// "time\tstrategy symbol\tmessage", the line the log file keeps.
        /// </summary>
        public override string ToString()
        {
            return LogTime.ToString(TimeFormat, CultureInfo.InvariantCulture) + "\t" + StrategySymbol + "\t" + Msg;
        }

        public static bool TryParse(string line, out ShelvesLogItem item)
        {
            item = null;
            // A null line is treated as empty and fails. The split count of 3 leaves any further
            // tabs inside the message.
            string[] parts = (line ?? "").Split(new[] { '\t' }, 3);
            // Fails with a null item when there are fewer than three fields or the time is not
            // exactly in TimeFormat.
            if (parts.Length < 3 ||
                !DateTime.TryParseExact(parts[0], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                return false;
            item = BuildShelvesLog(time, parts[1], parts[2]);
            return true;
        }
    }
}
