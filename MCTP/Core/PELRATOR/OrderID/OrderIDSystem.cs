using System;

namespace Core.PELRATOR.OrderID
{
    /// <summary>
    /// The engine's daily order ids: MMdd then a six-digit serial, e.g. 0507000001 for the first
    /// order on May 7. When a day's serials run out the day field moves on by 31, then by 62
    /// (0538..., 0569...), so a day has three blocks of serials.
    /// </summary>
    public static class OrderIDSystem
    {
        private const int BLOCKS = 3;

        /// <summary>
        /// Whether the id has a month and a day field of one of a day's blocks.
        /// </summary>
        public static bool IsValidOrderID(int orderID)
        {
            return TryGetMonthDay(orderID, out _, out _);
        }

        /// <summary>
        /// Whether the id is of a day within the kept days before today; a month and day later
        /// than today are of last year, as the order-data folders are read.
        /// </summary>
        public static bool IsActiveOrderID(int orderID, int keepDays)
        {
            DateTime? date = GetOrderDate(orderID);
            return date != null && date.Value >= DateTime.Today.AddDays(-keepDays);
        }

        /// <summary>
        /// Name of the order-data folder of the id's day (MMdd); the folder of the first block
        /// holds every block of the day.
        /// </summary>
        public static string GetDateFolderName(int orderID)
        {
            return TryGetMonthDay(orderID, out int month, out int day) ? month.ToString("D2") + day.ToString("D2") : "";
        }

        private static DateTime? GetOrderDate(int orderID)
        {
            if (!TryGetMonthDay(orderID, out int month, out int day))
                return null;
            DateTime today = DateTime.Today;
            if (day > DateTime.DaysInMonth(today.Year, month))
                return null;
            DateTime date = new DateTime(today.Year, month, day);
            return date > today ? date.AddYears(-1) : date;
        }

        private static bool TryGetMonthDay(int orderID, out int month, out int day)
        {
            month = orderID / 100000000;
            int dayField = orderID / 1000000 % 100;
            day = (dayField - 1) % 31 + 1;
            return orderID > 0 && month >= 1 && month <= 12 && dayField >= 1 && dayField <= 31 * BLOCKS
                && day <= DateTime.DaysInMonth(2000, month);
        }
    }
}
