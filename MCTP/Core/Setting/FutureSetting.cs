/*
 * Adds the futures module's switch-month modes to the shared settings. Each mode maps start days
 * to contract months in a list sorted by day, and the month in force on a day is the one whose
 * start day is latest but not after that day. FutureSetting loads the modes from the SwitchMonth
 * subkey after the base constructor has loaded everything else. It answers TryGetSwitchMonthModeYM
 * for today.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace Core.Setting
{
    /// <summary>
    /// 換月模組: for each mode, from which day which contract month (yyyyMM) is traded. Kept in
    /// the "SwitchMonth" key as mode = "yyyy/MM/dd=yyyyMM;yyyy/MM/dd=yyyyMM".
    /// </summary>
    public class SwitchMonthGroupList : Dictionary<string, SortedList<DateTime, string>>
    {
        /// <summary>
        /// Gives false with a null month when the mode is unknown or has no start day on or before
        /// the given day. A null mode is looked up as the empty string.
        /// </summary>
        public bool TryGetYM(string mode, DateTime day, out string ym)
        {
            ym = null;
            SortedList<DateTime, string> months;
            if (!TryGetValue(mode ?? "", out months))
                return false;
            // The pairs come in ascending date order, so the last one kept is the latest start not
            // after the day. With entries starting on days A and B, where B is later than A, a day
            // between them gives A's month, B or later gives B's, and a day before A gives none.
            foreach (var pair in months.Where(p => p.Key <= day))
                ym = pair.Value;
            return ym != null;
        }

        public void Load(RegistryKey key)
        {
            Clear();
            foreach (string mode in key.GetValueNames())
            {
                var months = new SortedList<DateTime, string>();
                // Entries that are not exactly "date=month", or whose date is not yyyy/MM/dd, are
                // skipped. A repeated date keeps its last month.
                foreach (string entry in (key.GetValue(mode)?.ToString() ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split('=');
                    DateTime from;
                    if (parts.Length == 2 && DateTime.TryParseExact(parts[0], "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
                        months[from] = parts[1];
                }
                // A mode whose entries all fail to parse is still listed, with an empty list, so
                // TryGetYM gives false for it.
                this[mode] = months;
            }
        }

        /// <summary>
        /// Each mode with the month it trades today.
        /// </summary>
        public override string ToString()
        {
            // Modes with no month for today show "?". The result is the mode names in dictionary
            // order, for example "A=m1, B=?".
            return string.Join(", ", Keys.Select(mode => mode + "=" + (TryGetYM(mode, DateTime.Today, out string ym) ? ym : "?")));
        }
    }

    /// <summary>
    /// The futures module's settings: the common ones plus the switch-month modes.
    /// </summary>
    public class FutureSetting : BaseSetting
    {
        public SwitchMonthGroupList SwitchMonthGroupList { get; } = new SwitchMonthGroupList();

        public FutureSetting(MCKind kind, string caption, string regPath, string defaultLogPath)
            : base(SettingType.Future, kind, caption, regPath, defaultLogPath)
        {
            // RegistryPath was set by the base constructor, which has already loaded the other
            // settings and added this instance to the sync list.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath + "\\SwitchMonth"))
                SwitchMonthGroupList.Load(key);
        }

        public override bool TryGetSwitchMonthModeYM(string mode, out string ym)
        {
            return SwitchMonthGroupList.TryGetYM(mode, DateTime.Today, out ym);
        }
    }
}
