//Pkg : ExtLib.DayOfWeekExt

namespace ExtLib.DayOfWeekExt
{
    using System;
    using System.Globalization;

    public static class DayOfWeekExtensions
    {
        public static string GetAbbreviatedDayName(this DayOfWeek day, CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.GetCultureInfo("en-US");
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, matching the order of
            // AbbreviatedDayNames; with en-US, Monday (1) gives "Mon".
            return culture.DateTimeFormat.AbbreviatedDayNames[(int)day];
        }

        public static DayOfWeek TransDayOfWeekFromAbbreviatedString(this string day, CultureInfo culture = null)
        {
            day = day.ToUpper();

            culture = culture ?? CultureInfo.GetCultureInfo("en-US");
            var abbreviatedDayNames = culture.DateTimeFormat.AbbreviatedDayNames;
            // Both sides are uppercased, so matching ignores case: "mon" becomes "MON", matches
            // "Mon" at index 1, and gives DayOfWeek.Monday.
            int index = Array.FindIndex(abbreviatedDayNames, o => o.ToUpper() == day);
            // An index of -1 means no name matched; the message shows the uppercased input.
            if (index < 0 || index > 6)
                throw new ArgumentException(day + " 無法轉換成 DayOfWeek");

            return (DayOfWeek)index;
        }
    }
}
